/*
 * Carries company, customer, web activity, dashboard, report-range and comment data between the
 * API and the client as plain property bags. Only CustomerWebActivityDto.FullName holds any logic.
 * Non-nullable strings default to empty so bound UI never reads null. Nullable ids and dates let a
 * missing value differ from Guid.Empty or the minimum date.
 */
namespace ZallaTor.Shared.Dtos;

public class CompanyDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Country { get; set; }
    public string? StateName { get; set; }
    public string? City { get; set; }
    public string? PostalCode { get; set; }
    public Guid MarketAreaId { get; set; }
    public Guid RegionId { get; set; }
    /// <summary>
    /// Unlike MarketAreaId and RegionId, this id is nullable, so a company can have no territory.
    /// </summary>
    public Guid? TerritoryId { get; set; }
    public bool DisableTracking { get; set; }
}

/// <summary>
/// A positional record, so equality compares the two ids by value, unlike the classes here.
/// </summary>
public record CompanySpecialAccountRequestDto(Guid CompanyId, Guid UserId);

public class CustomerDto
{
    public Guid Id { get; set; }
    /// <summary>
    /// A nullable int beside the Guid Id; its type matches the non-nullable CustomerId on
    /// CustomerWebActivityDto.
    /// </summary>
    public int? CustomerId { get; set; }
    public Guid? CompanyId { get; set; }
    public string Company { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string? CountryName { get; set; }
    public string? CountryCode { get; set; }
    public string? StateName { get; set; }
    public string? StateCode { get; set; }
    public string? City { get; set; }
    public string? ZipPostalCode { get; set; }
    public DateTime? CreatedDate { get; set; }
    public DateTime? RecentActivityDateTime { get; set; }
}

public class CustomerWebActivityDto
{
    public Guid? EntryId { get; set; }
    public int CustomerId { get; set; }
    public Guid? EngagementId { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public string? ActionType { get; set; }
    public string? FileName { get; set; }
    public string? ProductName { get; set; }
    public string? ProductDescription { get; set; }
    public string? ProductManufacturerName { get; set; }
    public string? Company { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? CountryName { get; set; }
    public string? StateName { get; set; }
    public string? City { get; set; }
    public string? ZipPostalCode { get; set; }
    /// <summary>
    /// Joins the names with one space, so with both names null it yields a single space rather than
    /// an empty string.
    /// </summary>
    public string FullName => $"{FirstName} {LastName}";
}

public class DashboardStatisticsDto
{
    public int WeeklyLeadsKnownCount { get; set; }
    public int WeeklyLeadsLastWeekCount { get; set; }
    public decimal LeadsActivityVariance { get; set; }
    public int CurrentMonthActivitiesKnownCount { get; set; }
    public int LastMonthActivitiesKnownCount { get; set; }
    public decimal MonthlyActivityVariance { get; set; }
}

/// <summary>
/// Nothing here checks that StartDate precedes EndDate.
/// </summary>
public class ReportRequestDto
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}

public class CommentDto
{
    public string FullName { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public DateTime DatePosted { get; set; }
}

public class PostCommentRequestDto
{
    /// <summary>
    /// All three ids are nullable, and the type itself does not check that any one of them is set.
    /// </summary>
    public Guid? CompanyId { get; set; }
    public Guid? LeadId { get; set; }
    public Guid? EngagementId { get; set; }
    public string? Message { get; set; }
}
