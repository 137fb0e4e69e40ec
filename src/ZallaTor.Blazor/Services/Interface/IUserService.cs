/*
 * Gets the current user or all users, saves a user and changes a password; single-user results may
 * be null.
 */
using ZallaTor.Shared.Dtos;
using System.Security.Claims;

namespace ZallaTor.Blazor.Services.Interface
{
    public interface IUserService
    {
        Task<UserDto?> GetCurrentUser();
        Task<List<UserDto>> GetUsers();
        Task<UserDto?> Save(UserDto request);
        Task<UserDto?> ChangePassword(ChangePasswordRequestDto request);
    }
}
