/*
 * Holds the user passed in by a parent and signs out by deleting the stored token and profile,
 * then requesting the authentication state again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using ZallaTor.Shared.Dtos;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Services.Interface;

namespace ZallaTor.Blazor.Layout.NavComponents
{
    public partial class CurrentUserComponent
    {
        [Inject] private IUserService _userService { get; set; }
        [Inject] private AuthenticationStateProvider _authStateProvider { get; set; }
        [Inject] private IStorage _storageService { get; set; }
        [Parameter]
        public UserDto User { get; set; } = new UserDto();
        private UserDto editUser { get; set; } = new UserDto();

        private async Task Logout()
        {
            await _storageService.Remove(StorageKeys.Token);
            await _storageService.Remove(StorageKeys.Profile);
            // Runs after both removals are awaited, so the provider is queried once they are gone;
            // its result is discarded.
            await _authStateProvider.GetAuthenticationStateAsync();
        }
    }
}
