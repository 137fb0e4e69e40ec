/*
 * Lets the user map a company to a market area, region and territory through three linked
 * drop-downs, and then submit that mapping. Each selection handler writes its choice into the
 * Company parameter and clears the levels below it. It then picks the first child entry as a
 * default, so a change at the top runs down the whole chain. On first render, the postal code is
 * used to preselect all three levels. The Update button sends Company to the company service and
 * raises OnSuccessfullMapped when the service returns a result.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ZallaTor.Blazor.Extensions;
using ZallaTor.Blazor.Services.Interface;
using System.Net.Http.Json;
using ZallaTor.Shared.Dtos;
using ZallaTor.Shared.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using ZallaTor.Domain.Shared;
using Microsoft.FluentUI.AspNetCore.Components;
using DevExpress.Blazor;

namespace ZallaTor.Blazor.Pages.Portal.Components
{
    public class UnmappedCompanyComponent: ComponentBase
    {
        [Inject] private ICompanyService _companyService { get; set; }
        [Inject] private IJSRuntime _js { get; set; }
        /// <summary>
        /// Holds the whole market area to region to territory tree. The option lists and the
        /// default picks are all read from it, so every id selected in the handlers must exist
        /// here.
        /// </summary>
        [Parameter] public List<MarketAreaDto> MarketAreaData { get; set; } = new List<MarketAreaDto>();
        /// <summary>
        /// Each selection is written straight into this object, not into a copy. The parent's
        /// instance therefore changes as the user picks values, even before Update is clicked.
        /// </summary>
        [Parameter] public CompanyDto Company { get; set; } = new CompanyDto();
        [Parameter] public EventCallback OnSuccessfullMapped { get; set; }
        /// <summary>
        /// When true, the controls are laid out as a full-width grid row and the
        /// activity-monitoring checkbox is shown. When false, they sit in a compact flex row with
        /// fixed widths.
        /// </summary>
        [Parameter] public bool SingleInstance { get; set; }
        [CascadingParameter(Name = "user-profile")] private UserDto? profile { get; set; }

        /// <summary>
        /// The selected ids are kept as strings because InputSelect&lt;string&gt; binds to them. An
        /// empty string means nothing is selected at that level.
        /// </summary>
        string _selectedMarketAreaId = "", _selectedRegionId = "", _selectedTerritoryId = "";
        TerritoryDto _zipCodeTerritory;
        /// <summary>
        /// Drives the progress overlay while UpdateCompanyMapping runs.
        /// </summary>
        bool _isbusy;

        /// <summary>
        /// The tree is built by hand with fixed sequence numbers. The region and territory option
        /// builders use their own numbers (25–27 and 38–40), so new elements must not reuse any of
        /// these values.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", SingleInstance ? "row" : "d-flex");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", SingleInstance ? "pb-2" : "pe-2");
            builder.OpenComponent<InputSelect<string>>(5);
            builder.AddComponentParameter(6, "class", "form-control form-control-sm");
            builder.AddComponentParameter(7, "style", SingleInstance ? "width:100%" : "width:150px");
            builder.AddComponentParameter(8, "Value", _selectedMarketAreaId);
            builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<string>(this, OnMarketAreaChanged));
            builder.AddComponentParameter(10, "ValueExpression", (Expression<Func<string>>)(() => _selectedMarketAreaId));
            // Options are listed in the order of MarketAreaData, whereas region options are sorted
            // by name.
            builder.AddAttribute(11, "ChildContent", (RenderFragment)(optionBuilder =>
            {
                foreach (var marketArea in MarketAreaData)
                {
                    optionBuilder.OpenElement(12, "option");
                    optionBuilder.AddAttribute(13, "value", marketArea.Id);
                    optionBuilder.AddContent(14, marketArea.Name);
                    optionBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n        ");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", SingleInstance ? "pb-2 col-8" : "pe-2");
            builder.OpenComponent<InputSelect<string>>(18);
            builder.AddComponentParameter(19, "class", "form-control form-control-sm");
            builder.AddComponentParameter(20, "style", SingleInstance ? "width:100%" : "width:200px");
            builder.AddComponentParameter(21, "Value", _selectedRegionId);
            builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, OnRegionChanged));
            builder.AddComponentParameter(23, "ValueExpression", (Expression<Func<string>>)(() => _selectedRegionId));
            builder.AddAttribute(24, "ChildContent", (RenderFragment)RenderRegionOptions);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(28, "\r\n        ");

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", SingleInstance ? "pb-3 col-4" : "pe-2");
            builder.OpenComponent<InputSelect<string>>(31);
            builder.AddComponentParameter(32, "class", "form-control form-control-sm");
            builder.AddComponentParameter(33, "style", SingleInstance ? "width:100%" : "width:100px");
            builder.AddComponentParameter(34, "Value", _selectedTerritoryId);
            builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, OnTerritoryChanged));
            builder.AddComponentParameter(36, "ValueExpression", (Expression<Func<string>>)(() => _selectedTerritoryId));
            builder.AddAttribute(37, "ChildContent", (RenderFragment)RenderTerritoryOptions);
            builder.CloseComponent();
            builder.CloseElement();

            // The checkbox column exists only in SingleInstance mode. The checkbox itself appears
            // only once a territory is chosen, and its value goes to the service with the rest of
            // Company.
            if (SingleInstance)
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "col-9");
                if (!string.IsNullOrEmpty(_selectedTerritoryId))
                {
                    builder.OpenComponent<DxCheckBox<bool>>(43);
                    builder.AddComponentParameter(44, "Checked", Company.DisableTracking);
                    builder.AddComponentParameter(45, "CheckedChanged", EventCallback.Factory.Create<bool>(this, value =>
                    {
                        Company.DisableTracking = value;
                    }));
                    builder.AddComponentParameter(46, "CheckedExpression", (Expression<Func<bool>>)(() => Company.DisableTracking));
                    builder.AddAttribute(47, "ChildContent", (RenderFragment)(contentBuilder =>
                    {
                        contentBuilder.AddContent(48, " Disable activity monitoring ");
                    }));
                    builder.CloseComponent();
                }
                builder.CloseElement();
            }

            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", SingleInstance ? "col-3 text-end" : "text-end");
            builder.OpenElement(51, "button");
            // The disabled styling depends only on whether a territory is selected. The click
            // handler is still attached, so UpdateCompanyMapping checks the same condition again.
            builder.AddAttribute(52, "class", "btn btn-sm " + (string.IsNullOrEmpty(_selectedTerritoryId) ? "disabled btn-secondary" : "btn-primary"));
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UpdateCompanyMapping));
            builder.AddContent(54, " Update ");
            builder.CloseElement();
            builder.AddMarkupContent(55, "\r\n            ");
            builder.OpenComponent<FluentOverlay>(56);
            // Not dismissable, so the user cannot close the overlay while a save is in progress.
            // VisibleChanged keeps _isbusy in step if the overlay changes its own visibility.
            builder.AddComponentParameter(57, "Dismissable", false);
            builder.AddComponentParameter(58, "Opacity", 0.4);
            builder.AddComponentParameter(59, "Visible", _isbusy);
            builder.AddComponentParameter(60, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value =>
            {
                _isbusy = value;
            }));
            builder.AddAttribute(61, "ChildContent", (RenderFragment)(overlayBuilder =>
            {
                overlayBuilder.OpenComponent<FluentProgressRing>(62);
                overlayBuilder.CloseComponent();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderRegionOptions(RenderTreeBuilder builder)
        {
            // When no market area is selected, Guid.Empty is used as the lookup key. That normally
            // matches nothing, so the list comes back empty instead of throwing. Guid.Parse needs
            // a GUID string, which the option values provide because they are entity ids.
            var regions = MarketAreaData.Where(x => x.Id == Guid.Parse(string.IsNullOrEmpty(_selectedMarketAreaId) ? Guid.Empty.ToString() : _selectedMarketAreaId)).FirstOrDefault()?.Regions.OrderBy(x => x.Name).ToList() ?? new List<RegionDto>();

            foreach (var region in regions)
            {
                builder.OpenElement(25, "option");
                builder.AddAttribute(26, "value", region.Id);
                builder.AddContent(27, region.Name);
                builder.CloseElement();
            }
        }

        private void RenderTerritoryOptions(RenderTreeBuilder builder)
        {
            // Uses the same empty-to-Guid.Empty rule at both levels. If either the market area or
            // the region is missing, the result is an empty list. Territories are shown by Code
            // and keep their data order.
            var territories = MarketAreaData.Where(x => x.Id == Guid.Parse(string.IsNullOrEmpty(_selectedMarketAreaId) ? Guid.Empty.ToString() : _selectedMarketAreaId)).FirstOrDefault()?.Regions.Where(x => x.Id == Guid.Parse(string.IsNullOrEmpty(_selectedRegionId) ? Guid.Empty.ToString() : _selectedRegionId)).FirstOrDefault()?.Territories ?? new List<TerritoryDto>();

            foreach (var territory in territories)
            {
                builder.OpenElement(38, "option");
                builder.AddAttribute(39, "value", territory.Id);
                builder.AddContent(40, territory.Code);
                builder.CloseElement();
            }
        }

        /// <summary>
        /// Preselection happens after the first render, so StateHasChanged must be called
        /// explicitly for the drop-downs to show it.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                _zipCodeTerritory = Fns.GetTerritoryDetailFromZipcode(MarketAreaData, Company.PostalCode);
                if (_zipCodeTerritory != null)
                {
                    _selectedMarketAreaId = _zipCodeTerritory.MarketAreaId.ToString();
                    // The handlers run top-down, and each one auto-fills the levels below it. For
                    // example, picking market area M fills in its first region and first
                    // territory. The next two assignments then replace those defaults with the
                    // region and territory found from the postal code.
                    OnMarketAreaChanged(_selectedMarketAreaId);

                    _selectedRegionId = _zipCodeTerritory.RegionId.ToString();
                    OnRegionChanged(_selectedRegionId);

                    _selectedTerritoryId = _zipCodeTerritory.Id.ToString();
                    OnTerritoryChanged(_selectedTerritoryId);

                    StateHasChanged();
                }

                else
                {
                    _selectedMarketAreaId = "";
                    StateHasChanged();
                }

            }
        }

        /// <summary>
        /// Lets a parent reuse this component for another company. All selections are cleared
        /// first. If the company has no TerritoryId, the method returns early and does not call
        /// StateHasChanged.
        /// </summary>
        public void EditCompanyMapping(CompanyDto company)
        {
            _selectedMarketAreaId = _selectedRegionId = _selectedTerritoryId = "";

            Company = company;

            if (!Company.TerritoryId.HasValue) return;
            _selectedMarketAreaId = Company.MarketAreaId.ToString() ?? string.Empty;
            _selectedRegionId = Company.RegionId.ToString() ?? string.Empty;
            _selectedTerritoryId = Company.TerritoryId.ToString() ?? string.Empty;

            StateHasChanged();
        }

        /// <summary>
        /// Passing an empty value to OnRegionChanged starts the cascade. That call picks the first
        /// region of the new market area, which in turn picks that region's first territory.
        /// </summary>
        private void OnMarketAreaChanged(string value)
        {
            _selectedMarketAreaId = value;
            // An empty selection is stored in the company as Guid.Empty, not as null.
            Company.MarketAreaId = string.IsNullOrEmpty(_selectedMarketAreaId) ? Guid.Empty : Guid.Parse(_selectedMarketAreaId);
            OnRegionChanged(string.Empty);
            StateHasChanged();
        }

        private void OnRegionChanged(string value)
        {
            _selectedRegionId = value;
            Company.RegionId = string.IsNullOrEmpty(_selectedRegionId) ? Guid.Empty : Guid.Parse(_selectedRegionId);

            // Fills in a default only when a market area is chosen and no region is. First()
            // throws if Company.MarketAreaId is not in MarketAreaData. The default is the first
            // region in data order, which may not be the first one shown in the name-sorted list.
            if (!string.IsNullOrEmpty(_selectedMarketAreaId) && string.IsNullOrEmpty(_selectedRegionId))
            {
                _selectedRegionId = MarketAreaData.Where(x => x.Id == Company.MarketAreaId).First().Regions.FirstOrDefault()?.Id.ToString() ?? string.Empty;
                Company.RegionId = string.IsNullOrEmpty(_selectedRegionId) ? Guid.Empty : Guid.Parse(_selectedRegionId);
            }
            OnTerritoryChanged(string.Empty);

            StateHasChanged();
        }

        private void OnTerritoryChanged(string value)
        {
            _selectedTerritoryId = value;
            Company.TerritoryId = string.IsNullOrEmpty(_selectedTerritoryId) ? Guid.Empty : Guid.Parse(_selectedTerritoryId);

            // Fills in the first territory of the selected region. Both First() calls throw if the
            // stored market area or region id is missing from MarketAreaData. If the region has no
            // territories, the selection stays empty.
            if (!string.IsNullOrEmpty(_selectedRegionId) && string.IsNullOrEmpty(_selectedTerritoryId))
            {
                _selectedTerritoryId = MarketAreaData.Where(x => x.Id == Company.MarketAreaId).First().Regions.First(x => x.Id == Company.RegionId).Territories.FirstOrDefault()?.Id.ToString() ?? string.Empty;
                Company.TerritoryId = string.IsNullOrEmpty(_selectedTerritoryId) ? Guid.Empty : Guid.Parse(_selectedTerritoryId);
            }


            StateHasChanged();
        }

        /// <summary>
        /// Blazor re-renders when the handler first yields at the delay, so the overlay becomes
        /// visible. It renders again when the handler finishes, by which time finally has reset
        /// _isbusy.
        /// </summary>
        private async Task UpdateCompanyMapping()
        {
            _isbusy = true;
            await Task.Delay(1000);

            try
            {
                // Guards against clicks while the button only looks disabled.
                if (string.IsNullOrEmpty(_selectedTerritoryId))
                {
                    _js.ShowError($"Market area, region and territory must be properly mapped!");
                    return;
                }

                var res = await _companyService.MapCompany(Company);
                // A null result ends the method quietly: no message is shown and the callback is
                // not raised.
                if (res is null) return;

                _js.ShowSuccess($"Company profile was successfully mapped!");
                // The parent is notified only after a non-null result and after the success
                // message has been shown.
                await OnSuccessfullMapped.InvokeAsync();
            }
            catch (Exception e)
            {
                // Any exception from the service or from the parent's callback is shown as an
                // error message. It is not rethrown.
                _js.ShowError(e.Message);
                return;
            }
            finally
            {
                // Runs on every path out of the try, including the early returns, so the overlay
                // is always cleared.
                _isbusy = false;
            }
        }
    }
}
