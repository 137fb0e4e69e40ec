/*
 * Renders a static messages dropdown for the navigation bar. Its badge always reads 0 and its menu
 * always says "No New Messages".
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZallaTor.Blazor.Layout.NavComponents
{
    public class MessageComponent : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The whole item is one markup literal with no parameters or injected services, so
            // every render is identical.
            builder.AddMarkupContent(0, "<li class=\"nav-item dropdown\"><a class=\"nav-icon dropdown-toggle\" href=\"#\" id=\"messagesDropdown\" data-bs-toggle=\"dropdown\"><div class=\"position-relative\"><i class=\"align-middle text-body far fa-fw fa-comment\"></i>\r\n            <span class=\"indicator bg-secondary\">0</span></div></a>\r\n    <div class=\"dropdown-menu dropdown-menu-lg dropdown-menu-end py-0\" aria-labelledby=\"messagesDropdown\"><div class=\"dropdown-menu-header\"><div class=\"position-relative\">                No New Messages\r\n            </div></div></div></li>");
        }
    }
}
