/*
 * Loads the card's data once, after the first render: market areas first, then the unmapped
 * companies. GetUnmappedCompanies empties and reloads the grid, fetches the companies, sorts them
 * by Name and refreshes the grid. It raises the busy panel around the fetch for every role except
 * the manufacturer role.
 */
using Microsoft.AspNetCore.Components;
using ZallaTor.Shared.Dtos;
using ZallaTor.Shared.Enums;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Blazor.Extensions;
using Microsoft.JSInterop;
using DevExpress.Blazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZallaTor.Blazor.Pages.Portal.Components
{
    public partial class DashboardCompanyMappingComponent
    {
        [CascadingParameter(Name = "user-profile")] UserDto profile { get; set; }
        [Inject] IMarketAreaService _marketAreaService { get; set; }
        [Inject] ICompanyService _companyService { get; set; }
        [Inject] IJSRuntime _js { get; set; }
        private IGrid Grid;
        private bool _isBusy;
        
        /// <summary>
        /// Grid is captured only after a render, so loading waits for the first one; later renders
        /// fetch nothing.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender) 
        {
            if(firstRender)
            {
                await GetMarketData();
                await GetUnmappedCompanies();
            }
        }
        private async Task GetMarketData() 
        {
            // A null result becomes an empty list, so the rows never receive null.
            marketAreas = await _marketAreaService.GetMarketAreaAsync() ?? new List<MarketAreaDto>();
        }
        private List<MarketAreaDto> marketAreas = new();
        private List<CompanyDto> unmappedCompanies = new();
        private async Task GetUnmappedCompanies()
        {
            // A null profile compares unequal to the manufacturer role id, so the busy panel shows
            // in that case too.
            if (profile?.RoleId != RoleIds.All[RoleEnums.MANUFACTURER]) _isBusy = true; 
            try
            {
                unmappedCompanies = new List<CompanyDto>();
                this.StateHasChanged();
                this.Grid.Reload();
                List<CompanyDto>? companies = await _companyService.GetUnmappedCompanys();
                if (companies != null) unmappedCompanies = companies.OrderBy(x => x.Name).ToList();
            }
            catch (Exception e) { _js.ShowError(e.Message); }
            // This runs after the catch, so the busy flag clears and the grid refreshes even when
            // the fetch throws.
            if (profile?.RoleId != RoleIds.All[RoleEnums.MANUFACTURER]) _isBusy = false;
            this.StateHasChanged();
            this.Grid.Reload();
            this.Grid.AutoFitColumnWidths();
           
        }
        private void OnCompanyMapped(CompanyDto company) 
        {
            unmappedCompanies = unmappedCompanies.Where(x => x.Id != company.Id).ToList();
            StateHasChanged();
        }
    }
}
