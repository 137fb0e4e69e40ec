/*
 * Loads the current user after the first render and flips a collapse flag whose new value is sent
 * to the parent through a callback.
 */
using Microsoft.AspNetCore.Components;
using ZallaTor.Shared.Dtos;
using ZallaTor.Blazor.Services.Interface;

namespace ZallaTor.Blazor.Layout
{
    public partial class NavMenu
    {
        [Inject] private IUserService _userService { get; set; }
        private UserDto user { get; set; } = new UserDto();
        [Parameter] public EventCallback<bool> ToggleNavEvent { get; set; }
        private bool ToggleNavCollapse { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only the first render loads the user; a null result keeps the empty default UserDto.
            if (!firstRender) return;

            UserDto data = await _userService.GetCurrentUser();
            if (data == null) return;

            user = data;
            // The load runs after rendering, so a re-render is requested to show the fetched user.
            StateHasChanged();
        }

        private async void ToggleNav()
        {
            ToggleNavCollapse = !ToggleNavCollapse;
            await ToggleNavEvent.InvokeAsync(ToggleNavCollapse);
        }
    }
}
