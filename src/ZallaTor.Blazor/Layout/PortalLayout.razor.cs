/*
 * Loads the current profile and engagement statistics on initialization, then subscribes to the
 * shared event publisher so each engagement update reloads the statistics and re-renders the
 * layout.
 */
using Microsoft.AspNetCore.Components;
using ZallaTor.Shared.Dtos;
using ZallaTor.Shared.Dtos.Engagement;
using ZallaTor.Blazor.Services.EventAction;
using ZallaTor.Blazor.Services.Interface;

namespace ZallaTor.Blazor.Layout
{
    public partial class PortalLayout
    {
        [Inject] private EventPublisherService _eventPublisherService { get; set; }
        [Inject] private IEngagementService _engagementService { get; set; }
        [Inject] private IUserService _userService { get; set; }
        public bool ToggleCollapse { get; set; }
        private UserDto profile = new UserDto();
        private EngagementStatisticDto engagementStatistic = new EngagementStatisticDto();

        protected override async Task OnInitializedAsync()
        {

            // A null user falls back to an empty UserDto, so profile is not left null.
            profile = await _userService.GetCurrentUser() ?? new UserDto();
            await GetEngagementStatistic();
            _eventPublisherService.OnEngagementUpdated += OnEngagementEvent;

        }

        private async Task GetEngagementStatistic()
        {
            engagementStatistic = await _engagementService.GetStatisticAsync() ?? new EngagementStatisticDto();
            StateHasChanged();
        }

        private async void OnEngagementEvent()
        {
            // The event may be raised outside the renderer's synchronization context, so the
            // reload and its StateHasChanged are marshalled through InvokeAsync.
            await this.InvokeAsync(() =>
            {
                return GetEngagementStatistic();
            });
        }
    }
}
