/*
 * Builds the current user from what local storage holds. A stored token means authenticated, and
 * the stored profile supplies the name and role claims.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using ZallaTor.Services.Interface;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Services.Implementation
{
    // Signed in while a token is stored; each call tells the subscribers when that has changed since the last one.
    public class AuthStateProvider : AuthenticationStateProvider
    {
        private readonly IStorage _storage;
        /// <summary>
        /// The last reported signed-in value. It starts false, so a first call that finds a token
        /// raises a change notification.
        /// </summary>
        private bool _signedIn;

        public AuthStateProvider(IStorage storage)
        {
            _storage = storage;
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            var identity = new ClaimsIdentity();
            if (!string.IsNullOrEmpty(await _storage.Get(StorageKeys.Token)))
            {
                // A token without a stored profile still yields an authenticated identity, with a
                // single-space name and an empty role.
                var profile = await _storage.Get<UserDto>(StorageKeys.Profile) ?? new UserDto();
                // Passing the authentication type "jwt" is what makes IsAuthenticated true; the
                // parameterless identity above is anonymous.
                identity = new ClaimsIdentity(
                    [new Claim(ClaimTypes.Name, $"{profile.FirstName} {profile.LastName}"), new Claim(ClaimTypes.Role, profile.RoleName)], "jwt");
            }

            var state = new AuthenticationState(new ClaimsPrincipal(identity));
            if (_signedIn != identity.IsAuthenticated)
            {
                _signedIn = identity.IsAuthenticated;
                NotifyAuthenticationStateChanged(Task.FromResult(state));
            }

            return state;
        }
    }
}
