/*
 * Renders users with optional action buttons and phone and region columns, and raises
 * OnActionClick with the clicked button and its user. Market areas and user roles are loaded once,
 * after the first render, and a re-render is then requested. Until that load finishes, region
 * lookups return their fallback values.
 */
#pragma warning disable BL0007
using System.Net;
using Microsoft.AspNetCore.Components;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Shared.Dtos;
using ZallaTor.Shared.Enums;

using Extensions = ZallaTor.Shared.Extensions;

namespace ZallaTor.Blazor.Pages.Portal.Components;
public partial class UserListComponent : ComponentBase
{
    [Inject] private IUserService _userService { get; set; } = default!;
    [Inject] private ZallaTor.Services.Interface.IAuthService _userAuthService { get; set; } = default!;
    [Inject] private IMarketAreaService _marketAreaService { get; set; } = default!;

    [Parameter] public List<UserDto> Users { get; set; } = [];

    [Parameter] public List<Button> ActionButton { get; set; } = [];

    private List<MarketAreaDto> marketArea { get; set; } = [];

    private List<UserRoleDto> userRoles { get; set; } = [];

    /// <summary>
    /// An action button whose properties are set only through its constructors; Label and FwIcon
    /// stay empty when the shorter ones are used.
    /// </summary>
    public class Button
    {
        public string Label { get; private set; } = string.Empty;
        public string FwIcon { get; private set; } = string.Empty;
        public string ActionId { get; private set; } = string.Empty;

        public Button(string actionId)
        {
            ActionId = actionId;
        }

        public Button(string actionId, string label)
        {
            Label = label;
            ActionId = actionId;
        }

        public Button(string actionId, string label, string icon)
        {
            Label = label;
            FwIcon = icon;
            ActionId = actionId;
        }
    }

    #region Parameters

    [Parameter]
    public bool ShowAction { get; set; }

    [Parameter] public bool ShowPhone { get; set; }

    [Parameter] public bool ShowRegion { get; set; }

    [Parameter] public EventCallback<(Button Button, UserDto user)> OnActionClick { get; set; }

    #endregion

    #region Actions

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            await LoadMarketArea();
        }
    }

    /// <summary>
    /// The result depends on the role. A BD user gets a badge with the name of the market area
    /// matching marketId, and a PowerUser gets "-". Any other role looks up regionId among the
    /// regions of all market areas, falling back to "-". Names are HTML-encoded because the BD
    /// result is markup.
    /// </summary>
    private string GetRegionName(Guid roleId, Guid regionId, Guid marketId)
    {
        if (roleId == RoleIds.All[RoleEnums.BD])
        {
            var regionName = marketArea.Where(x => x.Id == marketId).FirstOrDefault()?.Name;

            return $"<span class='badge badge-subtle-secondary me-2'>{WebUtility.HtmlEncode(regionName)}</span>";
        }

        if (roleId == RoleIds.All[RoleEnums.PowerUser])
        {
            return "-";
        }

        var region = marketArea.SelectMany(x => x.Regions)
                                          .Where(x => x.Id == regionId)
                                          .FirstOrDefault();
        return region?.Name is { } name ? WebUtility.HtmlEncode(name) : "-";
    }

    /// <summary>
    /// Finds the first RSM-role user in Users with this region, so the manager must be in the list
    /// passed in; otherwise it returns "-".
    /// </summary>
    private string GetRegionManagerName(Guid regionId)
    {
        var regionManager = Users.Where(x => x.RegionId == regionId && x.RoleId == RoleIds.All[RoleEnums.RSM]).FirstOrDefault();

        if (regionManager is not null)
        {
            return $"{regionManager.FirstName} {regionManager.LastName}";
        }

        return "-";
    }

    /// <summary>
    /// A null response from either service keeps the previous list, which starts empty.
    /// </summary>
    private async Task LoadMarketArea()
    {
        var response = await _marketAreaService.GetMarketAreaAsync();
        var roleResponse = await _userAuthService.GetUserRoles();
        if (response is not null)
        {
            marketArea = response;
        }

        if (roleResponse is not null)
        {
            userRoles = roleResponse;
        }

        // OnAfterRenderAsync does not re-render on its own, so without this the loaded data would
        // not appear.
        StateHasChanged();
    }
    #endregion
}
