/*
 * Lists engagements and lets a user change one engagement's status, with the engagement picked by
 * an optional Guid in the route. The list and the status choices load once, after the first
 * render. Route changes then set which engagement is being edited and preselect its current status
 * from the loaded list. Submitting sends the new status, announces the update through the event
 * publisher, and reloads the list.
 */
using ZallaTor.Blazor.Extensions;
using ZallaTor.Blazor.Services.EventAction;
using ZallaTor.Blazor.Services.Interface;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ZallaTor.Domain.Shared;
using ZallaTor.Shared.Dtos;
using DevExpress.Blazor;
using ZallaTor.Shared.Dtos.Engagement;
using Microsoft.FluentUI.AspNetCore.Components;
using ZallaTor.Blazor.Pages.Portal.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace ZallaTor.Blazor.Pages.Portal;

[Layout(typeof(Layout.PortalLayout))]
[Route("/launch/engagement")]
[Route("/launch/engagement/{EngagementId}")]
public partial class EngagementPage : ComponentBase
{
    [Inject] private IJSRuntime _js { get; set; } = default!;
    [Inject] private NavigationManager _nav { get; set; } = default!;
    [Inject] private EventPublisherService _eventPublisherService { get; set; } = default!;

    [Inject] private IEngagementService _engagementService { get; set; } = default!;


    [Parameter] public string EngagementId { get; set; } = string.Empty;


    private List<EngagementDto> engagements = new List<EngagementDto>();

    private List<string> _statusTypes = new();
    private string _selectedStatus = string.Empty;


    /// <summary>
    /// Parameters can be set before the list has loaded, so the status may stay empty here;
    /// GetEngagementList fills it in afterwards. A non-Guid id clears the edit target.
    /// </summary>
    protected override void OnParametersSet()
    {
        _engagementEditId = null;
        if (!string.IsNullOrWhiteSpace(EngagementId))
        {
            EngagementId = EngagementId.Trim();
            if (Guid.TryParse(EngagementId, out Guid guid))
            {
                _engagementEditId = guid;
                _selectedStatus = engagements.Where(x => x.Id == _engagementEditId.Value).FirstOrDefault()?.Status.ToString() ?? string.Empty;
            }
        }


        base.OnParametersSet();
    }


    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Status types load before the list. The list is only fetched if it is still empty.
            await GetStatusTypes();
            if (engagements.Count == 0)
            {
                await GetEngagementList();
            }
        }
    }
    private async Task GetStatusTypes()
    {
        // The service returns one comma-separated string, so "A, B" becomes ["A", "B"]. An empty
        // result keeps the previous list.
        string tags = await _engagementService.GetEngagementStatusTypes();
        if (string.IsNullOrEmpty(tags))
        {
            return;
        }
        _statusTypes = tags.Split(",").Select(x => x.Trim()).ToList();
    }


    private async Task GetEngagementList()
    {
        _isBusy = true;
        StateHasChanged();
        try
        {
            // A null result becomes an empty list. On an exception the previous list stays in
            // place.
            engagements = await _engagementService.GetEngagementListAsync() ?? new List<EngagementDto>();
        }
        catch (Exception e)
        {
            _js.ShowError(e.Message);
        }
        finally
        {
            // This runs even after a failure, so the selected status again matches whichever list
            // is loaded.
            if (_engagementEditId.HasValue)
            {
                _selectedStatus = engagements.Where(x => x.Id == _engagementEditId.Value).FirstOrDefault()?.Status.ToString() ?? string.Empty;
            }

            _isBusy = false;
            StateHasChanged();
        }
    }




    private bool _isBusy = false;

    private void ShowEngagementDetail(Guid engagementId)
    {
        // Changing the route triggers OnParametersSet, which picks up the new edit target.
        _nav.NavigateTo($"/launch/engagement/{engagementId}");
    }
    private void HideEngagementDetail()
    {
        _nav.NavigateTo($"/launch/engagement");
    }



    private IGrid Grid = default!;
    private Guid? _engagementEditId = null;

    private async void SubmitStatus()
    {
        _isBusy = true;
        try
        {
            // A status that doesn't parse returns early, but the finally block still reloads the
            // list.
            if (!Enum.TryParse<EnumEngagementStatus>(_selectedStatus, out EnumEngagementStatus status)) return;

            await _engagementService.UpdateStatus(new EngagementUpdateStatusDto { Id = _engagementEditId!.Value, Status = status });
            _js.ShowSuccess("Engagement status was successfully updated!");
            // Other listeners are notified only after the update call succeeds.
            _eventPublisherService.EngagementUpdate();
        }
        catch (Exception e)
        {
            _js.ShowError(e.Message);
        }
        finally
        {
            _isBusy = false;
            await GetEngagementList();
            StateHasChanged();
        }
    }
}
