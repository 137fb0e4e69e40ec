/*
 * Renders a FluentSearch box whose text passes through the debouncing SearchValue property. Label
 * supplies the placeholder, Id the element id, and the component instance is kept in searchBox.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.JSInterop;
using ZallaTor.Shared.Dtos;
using System.Timers;

namespace ZallaTor.Blazor.Pages.Portal.Components
{
    public partial class RebounceTextBox : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent(0, typeof(Microsoft.FluentUI.AspNetCore.Components.FluentSearch));
            // Fires on every keystroke, so each character restarts the debounce timer through the
            // setter; a null event value becomes null text.
            __builder.AddAttribute(1, "oninput", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (e) => { SearchValue = e.Value?.ToString(); }));
            __builder.AddAttribute(2, "Placeholder", Label);
            __builder.AddAttribute(3, "AutoComplete", "off");
            __builder.AddAttribute(4, "Id", Id);
            __builder.AddAttribute(5, "Value", SearchValue);
            // After the new value is stored through the setter, HandleClear runs; it acts only
            // when the stored text is not blank.
            __builder.AddAttribute(6, "ValueChanged", EventCallback.Factory.Create<string>(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(__value => { SearchValue = __value; return Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(HandleClear); }, SearchValue), SearchValue)));
            __builder.AddAttribute(7, "ValueExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => SearchValue));
            __builder.AddComponentReferenceCapture(8, __value => searchBox = (Microsoft.FluentUI.AspNetCore.Components.FluentSearch)__value);
            __builder.CloseComponent();
        }
    }
}
