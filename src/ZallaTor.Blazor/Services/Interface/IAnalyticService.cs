/*
 * Contract for dashboard statistics and leads: one lead by integer customer id (may be null), all
 * leads, unassigned leads, and web activities filtered by lead id, company Guid, engagement Guid
 * or a report request.
 */
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Services.Interface
{
    public interface IAnalyticService
    {
        Task<DashboardStatisticsDto> GetDashboardStatistics();
        Task<CustomerDto?> GetLeadByCustomerId(int id);
        Task<List<CustomerDto>> GetLeads();
        Task<List<CustomerDto>> UnassignedLeads();
        Task<List<CustomerWebActivityDto>> GetLeadsWebActivities(int leadId);
        Task<List<CustomerWebActivityDto>> GetWebActivitiesByCompanyId(Guid Id);
        Task<List<CustomerWebActivityDto>> GetWebActivitiesByEngagementId(Guid Id);
        Task<List<CustomerWebActivityDto>> Report(ReportRequestDto request);
    }
}
