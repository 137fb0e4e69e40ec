/*
 * Wraps the user endpoints through IProxy: change password, current user, the user list, and
 * saving a user. Save POSTs to the same "user" route that GetUsers reads with GET.
 */
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Services.Interface;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Services.Implementation
{
    public class UserService : IUserService
    {
        private readonly IProxy _proxy;

        public UserService(IProxy proxy)
        {
            _proxy = proxy;
        }

        public async Task<UserDto> ChangePassword(ChangePasswordRequestDto request)
        {
            // ManageProfile treats a null reply from this call as no success and shows no
            // confirmation.
            return await _proxy.PostAsync<UserDto,ChangePasswordRequestDto>("user/changepassword", request);
        }

        public async Task<UserDto> GetCurrentUser()
        {
            return await _proxy.GetAsync<UserDto>("user/currentuser");
        }

        public async Task<List<UserDto>> GetUsers()
        {
            return await _proxy.GetAsync<List<UserDto>>("user");
        }

        public async Task<UserDto> Save(UserDto request)
        {
            return await _proxy.PostAsync<UserDto,UserDto>("user", request);
        }
    }
}
