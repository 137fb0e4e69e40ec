/*
 * Wraps the engagement endpoints through IProxy. It creates engagements, updates their status and
 * reads lists, statistics, status types and action types. Two reads replace a null reply with an
 * empty default, and creating an action type is followed by a re-read of the full list.
 */
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Services.Interface;
using ZallaTor.Shared.Dtos.Engagement;

namespace ZallaTor.Blazor.Services.Implementation
{
    public class EngagementService : IEngagementService
    {
        private readonly IProxy _proxy;

        public EngagementService(IProxy proxy)
        {
            _proxy = proxy;
        }

        public async Task<ZallaTor.Shared.Dtos.CreateEngagementRequestDto> CreateEngagement(ZallaTor.Shared.Dtos.CreateEngagementRequestDto request)
        {

            // The same DTO type is used for both the request body and the reply.
            return await _proxy.PostAsync<ZallaTor.Shared.Dtos.CreateEngagementRequestDto, ZallaTor.Shared.Dtos.CreateEngagementRequestDto>($"engagement", request);

        }


        public async Task<List<EngagementActionTypeDto>> CreateNewActionType(string actionTypeName)
        {
            // The name travels in the query string with no request body, null becomes an empty
            // name, and the reply is discarded.
            await _proxy.PostAsync<EngagementActionTypeDto>("engagement/engagement-action-type?name=" + Uri.EscapeDataString(actionTypeName ?? string.Empty));
            // A second request runs only after the POST completes, so the returned list reflects
            // the new action type.
            return await GetEngagementActionsAsync();
        }

        public async Task<List<EngagementActionTypeDto>> GetEngagementActionsAsync()
        {
            return await _proxy.GetAsync<List<EngagementActionTypeDto>>($"engagement/engagement-action-type");
        }

        public async Task<List<EngagementDto>> GetEngagementListAsync()
        {
            // A null reply becomes an empty list, so callers can enumerate without a null check.
            return await _proxy.GetAsync<List<EngagementDto>>($"engagement") ?? new();
        }

        public async Task<string> GetEngagementStatusTypes()
        {
            // Status types arrive as a single string, and null becomes string.Empty.
            return await _proxy.GetAsync<string>($"engagement/status-types") ?? string.Empty;
        }

        public async Task<EngagementStatisticDto> GetStatisticAsync()
        {
            return await _proxy.GetAsync<EngagementStatisticDto>("engagement/statistics");
        }

        public async Task<EngagementDto> UpdateStatus(EngagementUpdateStatusDto status)
        {
            return await _proxy.PostAsync<EngagementDto,EngagementUpdateStatusDto>("engagement/update-status",status);
        }

    }
}
