/*
 * Shows a portal page of users with edit and delete action buttons. On the first render it loads
 * users from the user service, adds the two buttons and re-renders. Clicks on the edit button are
 * passed to the add/edit user component. Region manager names are looked up in the loaded user
 * list.
 */
using Microsoft.AspNetCore.Components;
using ZallaTor.Blazor.Layout;
using ZallaTor.Blazor.Pages.Portal.ManageUserComponents;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Blazor.Services;
using ZallaTor.Services.Interface;
using ZallaTor.Shared.Dtos;
using ZallaTor.Shared.Enums;
using ZallaTor.Blazor.Pages.Portal.Components;

namespace ZallaTor.Blazor.Pages.Portal
{
    [Route("/launch/manage-users")]
    [Layout(typeof(PortalLayout))]
    public partial class ManageUsers : ComponentBase
    {
        #region DI
        [Inject]
        private IUserService _userService { get; set; }
        [Inject] private IAuthService _userAuthService { get; set; }
        [Inject] private IMarketAreaService _marketAreaService { get; set; }

        #endregion
        #region objects/variables
        /// <summary>
        /// Starts empty so the page can render before the service call returns; LoadUsers replaces
        /// it.
        /// </summary>
        private List<UserDto> users { get; set; } = new List<UserDto>();
        private UserDto userModel { get; set; } = new UserDto();
        private List<UserTerritoryDto> userTerritories { get; set; } = new List<UserTerritoryDto>();
        private AddEditUserComponent _addEditUser = new AddEditUserComponent();
        private List<UserListComponent.Button> actionButtons = new List<UserListComponent.Button>();
        #endregion

        #region events/methods

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Loading happens only once, after the first render, not on every render.
            if (firstRender)
            {
                await this.LoadUsers();
                this.actionButtons.Add
                    (
                        new UserListComponent.Button("edit", "", "fa-edit")
                    );
                this.actionButtons.Add
                    (
                        new UserListComponent.Button("delete", "", "fa-trash-alt")
                    );
                // Changes made in OnAfterRenderAsync do not re-render by themselves, so the
                // buttons only appear after this call.
                this.StateHasChanged();
            }
        }
        private void UserListActionClick(UserListComponent.Button button, UserDto user)
        {
            // Only the "edit" action is handled; any other ActionId, including "delete", does
            // nothing here.
            if (button.ActionId == "edit")
            {
                _addEditUser.EditUser(user);
            }
        }
        private async Task LoadUsers()
        {
            var result = await _userService.GetUsers();
            // A null result leaves the current list unchanged.
            if (result == null)
            {
                return;
            }
            this.users = result;
            this.StateHasChanged();
        }
        private string GetRegionManagerName(Guid regionId){
            // The first user in the region whose RoleId is the RSM role is chosen, so with several
            // matches the list order decides.
            var manager = users.Where(x => x.RegionId == regionId && x.RoleId == RoleIds.All[RoleEnums.RSM]).FirstOrDefault();
            if (manager != null)
            {
                return manager.FirstName + " "+ manager.LastName;
            }
            // For example, a region with no RSM user shows "-".
            return "-";
        }
        #endregion
    }
}
