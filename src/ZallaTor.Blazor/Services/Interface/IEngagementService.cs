/*
 * Engagement contract: listing action types and adding one by name, and creating an engagement,
 * which returns the same request type it takes. It also updates status and reads statistics (both
 * may be null), the engagement list, and status types as a single string.
 */
using ZallaTor.Shared.Dtos;
using ZallaTor.Shared.Dtos.Engagement;

namespace ZallaTor.Blazor.Services.Interface
{
    public interface IEngagementService
    {
        Task<List<EngagementActionTypeDto>> GetEngagementActionsAsync();
        Task<List<EngagementActionTypeDto>> CreateNewActionType(string actionTypeName);
        Task<CreateEngagementRequestDto> CreateEngagement(CreateEngagementRequestDto request);
        Task<EngagementDto?> UpdateStatus(EngagementUpdateStatusDto status);
        Task<EngagementStatisticDto?> GetStatisticAsync();
        Task<List<EngagementDto>> GetEngagementListAsync();
        Task<string> GetEngagementStatusTypes();
    }
}
