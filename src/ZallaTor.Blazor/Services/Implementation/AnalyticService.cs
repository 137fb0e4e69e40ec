/*
 * Client-side wrapper for the analytics endpoints. Each method builds a path under the "analytics"
 * prefix and forwards it to IProxy, returning the deserialized result unchanged. Every method is a
 * GET except Report, which POSTs its request as the body.
 */
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Services.Interface;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Services.Implementation
{
    public class AnalyticService : IAnalyticService
    {
        private readonly IProxy _proxy;
        private readonly string baseUrl;

        public AnalyticService(IProxy proxy)
        {
            _proxy = proxy;
            // The prefix is fixed here and shared by every method below, so changing it moves all
            // the routes together.
            baseUrl = "analytics";
        }

        public async Task<DashboardStatisticsDto> GetDashboardStatistics()
        {
            return await _proxy.GetAsync<DashboardStatisticsDto>($"{baseUrl}/dashboard/statistics");
        }

        public async Task<CustomerDto> GetLeadByCustomerId(int id)
        {
            return await _proxy.GetAsync<CustomerDto>($"{baseUrl}/lead/{id}");
        }

        public async Task<List<CustomerDto>> GetLeads()
        {
            return await _proxy.GetAsync<List<CustomerDto>>($"{baseUrl}/lead");
        }

        public async Task<List<CustomerWebActivityDto>> GetLeadsWebActivities(int leadId)
        {
            // Example: leadId 42 requests "analytics/lead/42/activities". Lead ids are ints, while
            // company and engagement ids are Guids.
            return await _proxy.GetAsync<List<CustomerWebActivityDto>>($"{baseUrl}/lead/{leadId}/activities");
        }

        public async Task<List<CustomerWebActivityDto>> GetWebActivitiesByCompanyId(Guid Id)
        {
            // The Guid is interpolated in its default hyphenated form, for example
            // "analytics/company/<guid>/activities".
            return await _proxy.GetAsync<List<CustomerWebActivityDto>>($"{baseUrl}/company/{Id}/activities");
        }

        public async Task<List<CustomerWebActivityDto>> GetWebActivitiesByEngagementId(Guid Id)
        {
            return await _proxy.GetAsync<List<CustomerWebActivityDto>>($"{baseUrl}/engagement/{Id}/activities");
        }

        public async Task<List<CustomerWebActivityDto>> Report(ReportRequestDto request)
        {
            // Filtering lives in the posted ReportRequestDto rather than the path, and the reply
            // has the same activity-list shape as the GET methods.
            return await _proxy.PostAsync<List<CustomerWebActivityDto>, ReportRequestDto>($"{baseUrl}/report",request);
        }

        public async Task<List<CustomerDto>> UnassignedLeads()
        {
            return await _proxy.GetAsync<List<CustomerDto>>($"{baseUrl}/lead/unassigned");
        }

    }
}
