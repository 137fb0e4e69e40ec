/*
 * Renders a theme-toggle nav item with sun and moon icons as fixed markup. It has no click
 * handling of its own and starts hidden through d-none.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZallaTor.Blazor.Layout.NavComponents
{
    public class ToggleThemeComponent : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<li class=\"nav-item nav-theme-toggle dropdown d-none\"><a class=\"nav-icon js-theme-toggle\"><div class=\"position-relative\"><i class=\"align-middle text-body far fa-fw fa-sun\"></i>\r\n            <i class=\"align-middle text-body far fa-fw fa-moon\"></i></div></a></li>");
        }
    }
}
