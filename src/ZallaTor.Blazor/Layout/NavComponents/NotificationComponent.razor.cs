/*
 * Renders a static alerts dropdown for the navigation bar. It has a bell-slash icon and a menu
 * that always says "No New Notifications", with nothing counted or fetched.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZallaTor.Blazor.Layout.NavComponents
{
    public class NotificationComponent : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<li class=\"nav-item dropdown me-2 ms-2\"><a class=\"nav-icon dropdown-toggle\" href=\"#\" id=\"alertsDropdown\" data-bs-toggle=\"dropdown\"><div class=\"position-relative\"><i class=\"align-middle text-body far fa-fw fa-bell-slash\"></i></div></a>\r\n    <div class=\"dropdown-menu dropdown-menu-lg dropdown-menu-end py-0\" aria-labelledby=\"alertsDropdown\"><div class=\"dropdown-menu-header\">            No New Notifications\r\n        </div></div></li>");
        }
    }
}
