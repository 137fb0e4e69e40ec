/*
 * Code-behind for a dialog that turns the selected customer web activities into an engagement
 * assigned to a user. Initialization loads the users and action types, with null results replaced
 * by empty lists. The user can add an action type, whose returned list replaces the loaded one,
 * then submit the request. Both actions set _isBusy while the service call runs and re-render when
 * it finishes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using ZallaTor.Shared.Dtos;
using ZallaTor.Shared.Dtos.Engagement;
using ZallaTor.Shared;
using ZallaTor.Blazor.Services.Interface;
using System.ComponentModel.DataAnnotations;
using ZallaTor.Blazor.Services.EventAction;
using ZallaTor.Blazor.Extensions;

namespace ZallaTor.Blazor.Pages.Portal.Components
{
    public partial class ActivityLogCreateEventActionComponent
    {
        private bool _addNewActionType;
        private bool _isBusy;

        [CascadingParameter(Name = "user-profile")] UserDto? profile { get; set; }

        [Parameter] public List<CustomerWebActivityDto> SelectedWebActivities { get; set; } = new List<CustomerWebActivityDto>();
        [Parameter] public EventCallback OnEngagementCreated { get; set; }

        [Inject] private EventPublisherService _eventActionService { get; set; }
        [Inject] private IEngagementService _engagementService { get; set; }
        [Inject] private IUserService _userService { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }

        private List<UserDto> _users = new List<UserDto>();
        private List<EngagementActionTypeDto> _actionTypeDtos = new List<EngagementActionTypeDto>();

        private CreateEngagementRequestDto model = new CreateEngagementRequestDto();
        private string _newActionTypeName = string.Empty;

        protected override async Task OnInitializedAsync()
        {
            _users = await _userService.GetUsers() ?? new List<UserDto>();

            _actionTypeDtos = await _engagementService.GetEngagementActionsAsync() ?? new List<EngagementActionTypeDto>();
        }

        private async void CreateActionType()
        {
            // The sanitized value is stored back before the check, so input that sanitizes to
            // nothing is rejected as empty.
            _newActionTypeName = _newActionTypeName.Sanitize();
            if (string.IsNullOrEmpty(_newActionTypeName))
            {
                _jsRuntime.ShowError("New action type name cannot be empty!");
                return;
            }

            _isBusy = true;
            try
            {
                var actionTypes = await _engagementService.CreateNewActionType(_newActionTypeName);
                // A null result leaves the form open with the typed name kept, so the user can
                // retry.
                if (actionTypes != null)
                {
                    _actionTypeDtos = actionTypes;

                    _addNewActionType = false;
                    _newActionTypeName = string.Empty; 
                }

                return;
            }
            catch (Exception e)
            {
                _jsRuntime.ShowError(e.Message);
                return;
            }
            finally
            {
                _isBusy = false;
                // These handlers are async void, so Blazor does not re-render after their awaits
                // complete; this explicit call shows the busy state and any updated list.
                StateHasChanged();
            }
        }

        private async void SubmitAction()
        {
            if(model.ActionType == Guid.Empty)
            {
                _jsRuntime.ShowError("No valid action type has been selected.");
                return;
            }

            if(model.AssignTo == Guid.Empty)
            {
                _jsRuntime.ShowError("All actions must be assigned to a user.");
                return;
            }

            // Activities without an EntryId add the default value of its type instead of being
            // skipped.
            model.ActivityIds = SelectedWebActivities.Select(x => x.EntryId.GetValueOrDefault()).ToList();

            try
            {
                _isBusy = true;

                await _engagementService.CreateEngagement(model);
                // If the parent callback throws, the catch shows the error, the dialog stays open
                // and the model is kept.
                await OnEngagementCreated.InvokeAsync();

                _jsRuntime.ShowSuccess("Engagement was successfully created");

                _eventActionService.EngagementCreated();
                CloseDialog();

                // The request is reset only after success, so a failed submission keeps the user's
                // input.
                model = new CreateEngagementRequestDto();
                return;
            }
            catch (Exception e)
            {
                _jsRuntime.ShowError(e.Message);
                return;
            }
            finally
            {
                _isBusy = false;
                StateHasChanged();
            }
        }

        public void CloseDialog()
        {
            // Closes the dialog by clicking the page element with the close-create-action class.
            _jsRuntime.TriggerClick(".close-create-action");
        }
    }
}
