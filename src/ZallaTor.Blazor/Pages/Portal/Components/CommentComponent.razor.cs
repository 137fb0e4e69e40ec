/*
 * Shows and posts the comments attached to a lead, company, engagement or customer. Each parameter
 * change resets the view, copies the ids into the post model and reloads the list. A customer id
 * is first resolved to its lead, and comments are fetched for one reference id, preferring lead,
 * then company, then engagement.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ZallaTor.Blazor.Extensions;
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Shared.Dtos;
using Extensions = ZallaTor.Shared.Extensions;

namespace ZallaTor.Blazor.Pages.Portal.Components;

public partial class CommentComponent : ComponentBase
{
    [Inject] private IJSRuntime _js { get; set; } = default!;
    [Inject] private IAnalyticService _analyticService { get; set; } = default!;
    [Inject]
    private ICommentService _service { get; set; } = default!;

    /// <summary>
    /// Set while a post or load runs and cleared in each finally block, so an exception cannot
    /// leave it set.
    /// </summary>
    private bool _isBusy;
    private bool _isEditMode;

    private PostCommentRequestDto model = new();

    private List<CommentDto> _comments = [];
    #region Parameters
    [Parameter]
    public Guid? CompanyId { get; set; }
    [Parameter]
    public Guid? LeadId { get; set; }
    [Parameter]
    public int CustomerId { get; set; } = 0;
    [Parameter]
    public Guid? EngagementId { get; set; }
    #endregion
    #region Actions
    protected override async Task OnParametersSetAsync()
    {
        // initial state
        _isEditMode = false;
        // The list is cleared before the id check, so a component whose ids are all removed shows
        // no old comments.
        _comments = [];

        // check if any id is provided
        if (CompanyId == null && LeadId == null && EngagementId == null && CustomerId == 0)
        {
            return;
        }

        // setup model
        SetModelProperties();

        // show edit mode
        _isEditMode = true;

        // load comments
        if (_isEditMode)
        {
            await LoadComments();
        }

        StateHasChanged();
    }

    private void SetModelProperties()
    {
        model.CompanyId = CompanyId;
        model.LeadId = LeadId;
        model.EngagementId = EngagementId;
    }

    /// <summary>
    /// This is async void, so callers cannot await it and it catches its own errors. Its finally
    /// block also runs after the empty-message return or a null response, so the list is reloaded
    /// and the typed message cleared in every case.
    /// </summary>
    private async void PostComment()
    {
        try
        {
            // check if the model has a comment
            model.Message = model.Message?.Trim() ?? string.Empty;
            if (string.IsNullOrEmpty(model.Message))
            {
                _js.ShowError("Empty comment not allowed");
                return;
            }

            _isBusy = true;
            var response = await _service.PostComment(model);
            if (response is null)
            {
                return;
            }
        }
        catch (Exception e)
        {
            _js.ShowError(e.Message);
        }
        finally
        {
            _isBusy = false;
            await LoadComments();
        }
    }

    private async Task LoadComments()
    {
        _isBusy = true;
        try
        {
            // verify that the parameters are set, fetch lead id if customer id is greater than 0
            if (CustomerId > 0)
            {
                var lead = await _analyticService.GetLeadByCustomerId(CustomerId);
                if (lead is null)
                {
                    return;
                }

                LeadId = lead.Id;
                CompanyId = lead.CompanyId;
                SetModelProperties();
            }

            // Only one id is queried; with both LeadId and CompanyId set, only the lead's comments
            // load. Guid.Empty is sent if none is set.
            var refId = Guid.Empty;
            if (LeadId != null)
            {
                refId = LeadId.Value;
            }
            else if (CompanyId != null)
            {
                refId = CompanyId.Value;
            }
            else if (EngagementId != null)
            {
                refId = EngagementId.Value;
            }

            var response = await _service.GetComments(refId);
            _comments = response ?? [];
            _comments = _comments.OrderByDescending(x => x.DatePosted).ToList();
        }
        catch (Exception e)
        {
            _js.ShowError(e.Message);
        }
        finally
        {
            _isBusy = false;
            model.Message = string.Empty;
            StateHasChanged();
        }
    }

    #endregion
}
