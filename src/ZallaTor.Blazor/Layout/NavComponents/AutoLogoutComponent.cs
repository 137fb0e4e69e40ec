/*
 * Sends the browser to the site root once, after the component's first render; later renders skip
 * the navigation.
 */
using Microsoft.AspNetCore.Components;


namespace ZallaTor.Blazor.Layout.NavComponents
{
    public class AutoLogoutComponent : ComponentBase
    {
        [Inject] private NavigationManager _nav { get; set; }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                _nav.NavigateTo("/");
                await Task.CompletedTask;
            }
        }
    }
}
