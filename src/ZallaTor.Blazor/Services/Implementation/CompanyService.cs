/*
 * Wraps the company endpoints through IProxy. The GETs list companies, unmapped companies, a
 * company's leads and the users who do or do not have access. The POSTs map a company and add or
 * remove special-account access, each returning the proxy's deserialized reply.
 */
using ZallaTor.Blazor.Services.Interface;
using ZallaTor.Services.Interface;
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Services.Implementation
{
    public class CompanyService : ICompanyService
    {
        private readonly IProxy _proxy;

        public CompanyService(IProxy proxy)
        {
            _proxy = proxy;
        }

        public Task<List<CompanyDto>> GetCompanys()
        {
            // Returns the proxy's task directly instead of awaiting it, so the caller awaits the
            // same task that the proxy produced.
            return _proxy.GetAsync<List<CompanyDto>>("company");
        }

        public async Task<List<CustomerDto>> GetLeadsByCompanyId(Guid companyId)
        {
            return await _proxy.GetAsync<List<CustomerDto>>($"company/{companyId}/leads");
        }

        public Task<List<CompanyDto>> GetUnmappedCompanys()
        {
            return _proxy.GetAsync<List<CompanyDto>>("company/unmapped");
        }

        public Task<CompanyDto> MapCompany(CompanyDto company)
        {
            return _proxy.PostAsync<CompanyDto, CompanyDto>($"company/map", company);
        }

        public async Task<List<UserDto>> GetUsersInCompanyById(Guid companyId)
        {
            return await _proxy.GetAsync<List<UserDto>>($"company/{companyId}/accessible-users");
        }

        public async Task<List<UserDto>> GetUsersNotInCompanyById(Guid companyId, string search)
        {
            // A null search becomes an empty string, giving "search=". Other text is
            // percent-escaped, so "a b" is sent as "a%20b".
            return await _proxy.GetAsync<List<UserDto>>($"company/{companyId}/inaccessible-users?search={Uri.EscapeDataString(search ?? string.Empty)}");
        }

        public async Task<List<UserDto>> AddSpecialAccount(CompanySpecialAccountRequestDto request)
        {
            // Both the add and remove calls return a user list from the same request type and
            // differ only in route.
            return await _proxy.PostAsync<List<UserDto>,CompanySpecialAccountRequestDto>($"company/add-special-account", request);
        }

        public async Task<List<UserDto>> RemoveSpecialAccount(CompanySpecialAccountRequestDto request)
        {
            return await _proxy.PostAsync<List<UserDto>, CompanySpecialAccountRequestDto>($"company/remove-special-account", request);
        }
    }
}
