/*
 * Wraps the authentication endpoints. Each method forwards to IProxy with a relative route and
 * returns the deserialized reply, which is default when the proxy reports a failed request.
 */
using ZallaTor.Services.Interface;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Services.Implementation
{
    public class AuthService : IAuthService
    {
        private readonly IProxy _proxy;

        public AuthService(IProxy proxy)
        {
            _proxy = proxy;
        }

        /// <summary>
        /// Returns null when the proxy gets a non-success status, so callers must check the result
        /// before reading JwToken.
        /// </summary>
        public async Task<SignInResponseDto?> SignIn(SignInRequestDto request)
        {
            return await _proxy.PostAsync<SignInResponseDto, SignInRequestDto>("auth/signin", request);
        }

        public async Task<PasswordResetResponseDto> RequestPasswordReset(string email)
        {
            // The email travels as an escaped query string value, and a null email is sent as an
            // empty value rather than throwing.
            return await _proxy.PostAsync<PasswordResetResponseDto>("auth/password-reset?email=" + Uri.EscapeDataString(email ?? string.Empty));
        }

        public async Task<PasswordResetTokenDto> ValidatePasswordResetToken(string token)
        {
            // The token is escaped because it becomes a path segment. A null token throws from
            // Uri.EscapeDataString.
            return await _proxy.GetAsync<PasswordResetTokenDto>($"auth/password-reset/{Uri.EscapeDataString(token)}");
        }

        public async Task<PasswordResetTokenDto> ResetPassword(PasswordResetTokenDto request)
        {
            return await _proxy.PostAsync<PasswordResetTokenDto, PasswordResetTokenDto>("auth/reset-password", request);
        }

        public async Task<List<UserRoleDto>> GetUserRoles()
        {
            return await _proxy.GetAsync<List<UserRoleDto>>("auth/roles");
        }
    }
}
