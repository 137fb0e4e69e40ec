/*
 * Runs an add-or-edit user form. It loads market areas and roles once, then keeps a `UserDto` in
 * step with cascading choices: role, then market area, then region, then territory, then zip
 * codes. The change handlers parse the selection strings into the model's Guid fields. Each level
 * below the role rebuilds the next one down and picks its first entry by default. The role only
 * switches which sections are shown. Saving sends the model to the user service, takes the
 * returned copy and tells the parent through `OnUserProfileSaved`.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.FluentUI.AspNetCore.Components;
using ZallaTor.Shared.Dtos;
using ZallaTor.Shared.Enums;
using ZallaTor.Shared.Utils;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Services.Interface;

namespace ZallaTor.Blazor.Pages.Portal.ManageUserComponents
{
    public partial class AddEditUserComponent
    {
        [Inject] private IAuthService _userAuthService { get; set; }
        [Inject] private IMarketAreaService _marketAreaService { get; set; }
        [Inject] private IUserService _userService { get; set; }

        [Inject] private IToastService _toastService { get; set; }

        /// <summary>
        /// Working user the form edits; replaced by `NewUser`, `EditUser` and a successful save.
        /// </summary>
        private UserDto model { get; set; } = new UserDto();
        /// <summary>
        /// String forms of the chosen IDs. The change handlers parse them into the model; an empty
        /// string becomes `Guid.Empty`.
        /// </summary>
        private string _selectedMarketArea = string.Empty;
        private string _selectedRoleId = string.Empty;
        private string _selectedRegionId = string.Empty;

        public List<MarketAreaDto> MarketArea { get; set; } = new List<MarketAreaDto>();
        public List<UserRoleDto> UserRoles { get; set; } = new List<UserRoleDto>();

        [Parameter] public EventCallback<UserDto> OnUserProfileSaved { get; set; }

        private List<RegionDto> regions { get; set; } = new List<RegionDto>();
        private List<TerritoryDto> territories { get; set; } = new List<TerritoryDto>();
        private List<TerritoryZipCodeDto> zipCodes { get; set; } = new List<TerritoryZipCodeDto>();

        /// <summary>
        /// Section visibility flags, all set by `OnUserRoleChanged`.
        /// </summary>
        private bool _showMarketArea;
        private bool _showRegion;
        private bool _showTerritory;
        private bool _showManufacturers;

        private bool _isBusy;

        /// <summary>
        /// Runs after `OnInitializedAsync` on first render, and again whenever parameters are set.
        /// Each run resets role and market area to the first loaded entries.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await InitializeComponent();
        }

        protected override async Task OnInitializedAsync()
        {
            await LoadMarketArea();
        }
        /// <summary>
        /// A null result from either service keeps the existing list, which starts out empty.
        /// </summary>
        private async Task LoadMarketArea()
        {
            var marketAreas = await _marketAreaService.GetMarketAreaAsync();
            var userRoles = await _userAuthService.GetUserRoles();

            if (marketAreas != null)
            {
                MarketArea = marketAreas;
            }

            if (userRoles != null)
            {
                UserRoles = userRoles;
            }

            StateHasChanged();
        }

        private async void NewUser()
        {
            model = new UserDto();
            _selectedRoleId = string.Empty;

            await InitializeComponent();
        }

        /// <summary>
        /// Picks the first role and market area, or `Guid.Empty` when a list is empty. It then runs
        /// both handlers so the flags and the region and territory lists follow. The region string
        /// is copied last because `PopulateRegion` sets `model.RegionId` to the first region.
        /// </summary>
        public async Task InitializeComponent()
        {
            model.RoleId = UserRoles.Count == 0 ? Guid.Empty : UserRoles.First().Id;
            model.MarketAreaId = MarketArea.Count == 0 ? Guid.Empty : MarketArea.First().Id;
            _selectedRoleId = model.RoleId.ToString();
            _selectedMarketArea = model.MarketAreaId.ToString();
            
            OnUserRoleChanged();
            OnMarketAreaChanged();
            _selectedRegionId = model.RegionId.ToString();
            await Task.CompletedTask;
        }
        /// <summary>
        /// The region string is set before `OnMarketAreaChanged`. `PopulateRegion` replaces
        /// `model.RegionId` with the first region, but the line-144 check keeps the stored region
        /// when it belongs to this market area. `OnUserRegionChanged` then parses it back into the
        /// model.
        /// </summary>
        public void EditUser(UserDto user)
        {
            model = user.DeepCopy();
            _selectedMarketArea = model.MarketAreaId.ToString();
            _selectedRegionId = model.RegionId.ToString();
            OnMarketAreaChanged();

            _selectedRoleId = model.RoleId.ToString();

            OnUserRoleChanged();
            OnUserRegionChanged();

            PopulateTerritory();
            StateHasChanged();
        }

        /// <summary>
        /// All flags are cleared first, so a role not listed here shows none of the optional
        /// sections. Example: Reseller shows market area, region and territory; MANUFACTURER shows
        /// only manufacturers.
        /// </summary>
        private void OnUserRoleChanged()
        {
            model.RoleId = string.IsNullOrEmpty(_selectedRoleId) ? Guid.Empty : Guid.Parse(_selectedRoleId);
            _showMarketArea = false;

            _showRegion = false;
            _showTerritory = false;
            _showManufacturers = false;

            switch (model.UserRole)
            {
                case RoleEnums.BD:
                    _showMarketArea = true;
                    break;
                case RoleEnums.RSM:
                    _showMarketArea = true;
                    _showRegion = true;
                    break;
                case RoleEnums.MANUFACTURER:
                    _showManufacturers = true;
                    break;
                case RoleEnums.Admin:
                    _showMarketArea = true;
                    break;
                case RoleEnums.Reseller:
                    _showMarketArea = true;
                    _showRegion = true;
                    _showTerritory = true;
                    break;
            }

            StateHasChanged();
        }

        private void OnMarketAreaChanged()
        {
            model.MarketAreaId = string.IsNullOrEmpty(_selectedMarketArea) ? Guid.Empty : Guid.Parse(_selectedMarketArea);

            PopulateRegion();
            // Keeps the chosen region if it is in the new market area's list. Otherwise it uses
            // the model's current `RegionId`.
            if (!regions.Any(x => x.Id.ToString() == _selectedRegionId)) _selectedRegionId = model.RegionId.ToString();
            StateHasChanged();
        }

        private void PopulateRegion()
        {
            // With no market area chosen, falls back to the first loaded one.
            if (model.MarketAreaId == Guid.Empty)
            {
                model.MarketAreaId = MarketArea?.FirstOrDefault()?.Id ?? Guid.Empty;
            }

            // Regions are sorted by name and the first becomes the model's region. With no
            // regions, the region and territory lists keep their old values.
            regions = MarketArea?.Where(x => x.Id == model.MarketAreaId)?.FirstOrDefault()?.Regions?.OrderBy(x => x.Name)?.ToList() ?? new();
            if (regions.Any())
            {
                model.RegionId = regions.First().Id;
                PopulateTerritory();
            }
        }

        private void OnUserRegionChanged()
        {
            model.RegionId = string.IsNullOrEmpty(_selectedRegionId) ? Guid.Empty : Guid.Parse(_selectedRegionId);
            this.territories = new List<TerritoryDto>();

            // An empty selection falls back to the first region and writes it back to the bound
            // string. With no regions, territories stay empty.
            if (model.RegionId == Guid.Empty)
            {
                if (regions.Count == 0)
                {
                    return;
                }

                model.RegionId = regions[0].Id;
                _selectedRegionId = model.RegionId.ToString();
            }

            PopulateTerritory();
        }

        private void PopulateTerritory()
        {
            // Finds the matching market area, then the region. If the area or region is not found,
            // the result is null and becomes an empty list.
            var list = MarketArea
                    .Where(x => x.Id == model.MarketAreaId).FirstOrDefault()?.Regions
                    .Where(x => x.Id == model.RegionId).FirstOrDefault()?.Territories;

            territories = (list ?? new()).OrderBy(x => x.Code).ToList();
            // Selects the first territory by `Code`. With none, the territory is `Guid.Empty` and
            // the zip code list is empty.
            SetSelectedTerritory(territories.Any() ? territories.First().Id : Guid.Empty);

            StateHasChanged();
        }

        private void SetSelectedTerritory(Guid Id)
        {
            model.TerritoryId = Id;
            zipCodes = territories.Where(x => x.Id == model.TerritoryId).FirstOrDefault()?.TerritoryZipCodes ?? new();
        }

        /// <summary>
        /// Adds one entry per zip code of the selected territory and skips zip code IDs already
        /// present, so a second call adds nothing. The label is the territory's `Code` as text.
        /// </summary>
        private void AddTerritoryZipCode()
        {
            var territory = this.territories.Where(x => x.Id == model.TerritoryId).FirstOrDefault()?.Code.ToString();
            foreach (var zipcode in zipCodes)
            {
                if (!model.UserTerritories.Any(x => x.TerritoryZipcodeId == zipcode.Id))
                {
                    model.UserTerritories.Add(new UserTerritoryDto().Create(
                        model.Id, model.TerritoryId, zipcode.Id, territory, zipcode.ZipFrom, zipcode.ZipTo));
                }
            }
        }

        /// <summary>
        /// Changes only the in-memory model; nothing is stored until `SaveUser`.
        /// </summary>
        private void RemoveTerritory(UserTerritoryDto territory)
        {
            model.UserTerritories.Remove(territory);
        }

        /// <summary>
        /// The `finally` block clears `_isBusy` on every path, including the early return. A null
        /// result leaves the model unchanged and fires neither the callback nor a toast. An
        /// exception shows its message as an error toast.
        /// </summary>
        private async Task SaveUser()
        {
            _isBusy = true;
            try
            {
                var result = await _userService.Save(model);
                if (result is null)
                {
                    return;
                }

                model = result;

                await OnUserProfileSaved.InvokeAsync(result);
                _toastService.ShowSuccess("Profile was successfully saved!");
            }
            catch (Exception e)
            {
                _toastService.ShowError(e.Message);
                return;
            }
            finally
            {
                _isBusy = false;
            }
        }
    }
}
