/*
 * Authentication contract: signing in, where the response may be null; password reset operations
 * keyed by email or token; and listing user roles.
 */
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Services.Interface
{
    public interface IAuthService
    {
        Task<SignInResponseDto?> SignIn(SignInRequestDto request);
        Task<PasswordResetResponseDto> RequestPasswordReset(string email);
        Task<PasswordResetTokenDto> ValidatePasswordResetToken(string token);
        Task<PasswordResetTokenDto> ResetPassword(PasswordResetTokenDto request);
        Task<List<UserRoleDto>> GetUserRoles();
    }
}
