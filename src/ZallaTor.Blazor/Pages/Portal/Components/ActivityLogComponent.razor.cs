/*
 * Loads customer web-activity records into a grid whenever the component's parameters are set,
 * choosing the source by lead, then company, then engagement. OnParametersSetAsync clears the list
 * and calls GetWebActivities only when at least one identifier is present. GetWebActivities
 * fetches the data, resets the selection, fits the grid columns and shows any exception message
 * through JS interop. The busy flag brackets the fetch, and the event-creation dialog is closed
 * once it finishes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using ZallaTor.Blazor.Extensions;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Pages.Portal.Components;

public partial class ActivityLogComponent : ComponentBase
{
    [Inject] IAnalyticService _analyticService { get; set; }
    [Inject] IJSRuntime _js { get; set; }


    [Parameter] public string Title { get; set; }
    [Parameter] public int LeadId { get; set; }
    [Parameter] public Guid? CompanyId { get; set; }
    [Parameter] public Guid? EngagementId { get; set; }

    [Parameter] public bool ShowLeadNameColumn { get; set; }
    [Parameter] public bool ShowFileName { get; set; }
    [Parameter] public bool DisableCreateEngagement { get; set; }

    private ActivityLogCreateEventActionComponent CreateEventActionComponent = new ActivityLogCreateEventActionComponent();


    IEnumerable<CustomerWebActivityDto> _webActivities = [];
    IReadOnlyList<object> _selectedWebActivities { get; set; } = [];
    DevExpress.Blazor.IGrid Grid;

    private bool _busy = false;
    protected override async Task OnParametersSetAsync()
    {
        _webActivities = [];
        // With no identifier set, no fetch happens and the grid stays empty.
        if (CompanyId.HasValue || LeadId != 0 || EngagementId.HasValue)
        {
            await GetWebActivities();
        }
    }

    private async Task GetWebActivities()
    {
        _webActivities = [];
        _busy = true;
        try
        {
            if (LeadId == 0 && CompanyId == null && EngagementId == null)
                return;

            List<CustomerWebActivityDto> data = [];
            // A nonzero LeadId takes priority even when CompanyId or EngagementId is also set; for
            // example, LeadId 5 with a CompanyId queries by lead only. A null service result
            // becomes an empty list.
            if (LeadId != 0)
            {
                data = await _analyticService.GetLeadsWebActivities(LeadId) ?? [];
            }
            else if (CompanyId != null)
            {
                data = await _analyticService.GetWebActivitiesByCompanyId(CompanyId.Value) ?? [];
            }
            else if(EngagementId != null)
            {
                data = await _analyticService.GetWebActivitiesByEngagementId(EngagementId.Value) ?? [];
            }
            // The selection is cleared on each reload, so it holds no rows from the previous
            // source.
            _selectedWebActivities = [];
            _webActivities = data ?? [];

            Grid.AutoFitColumnWidths();
        }
        catch (Exception e)
        {
            _js.ShowError(e.Message);
        }
        finally
        {
            // This runs on success, on failure and on the early return, so the busy flag is reset
            // and the dialog closed in every case.
            _busy = false;
            CreateEventActionComponent.CloseDialog();
        }

        // This is skipped on the early return inside try, because that return leaves the method
        // right after finally.
        StateHasChanged();
    }
}
