/*
 * Company contract: listing all or unmapped companies, mapping one (the result may be null), and
 * listing leads, members and non-members of a company by Guid. Adding and removing special
 * accounts take the same request type and each return a user list.
 */
using ZallaTor.Shared.Dtos;

namespace ZallaTor.Blazor.Services.Interface
{
    public interface ICompanyService
    {
        Task<List<CompanyDto>> GetCompanys();
        Task<List<CustomerDto>> GetLeadsByCompanyId(Guid companyId);
        Task<List<CompanyDto>> GetUnmappedCompanys();
        Task<CompanyDto?> MapCompany(CompanyDto company);
        Task<List<UserDto>> GetUsersInCompanyById(Guid companyId);
        Task<List<UserDto>> GetUsersNotInCompanyById(Guid companyId, string search);
        Task<List<UserDto>> AddSpecialAccount(CompanySpecialAccountRequestDto request);
        Task<List<UserDto>> RemoveSpecialAccount(CompanySpecialAccountRequestDto request);
    }
}
