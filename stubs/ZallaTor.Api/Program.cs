// Stand-in for the ZallaTor back-end server (not available here): an in-memory minimal API on http://127.0.0.1:5080/api/,
// loaded at start from seed.json (dates shifted so the seed's day is today), serving the routes the client calls.
using System.Text.Json;
using ZallaTor.Domain.Shared;
using ZallaTor.Shared;
using ZallaTor.Shared.Dtos;
using ZallaTor.Shared.Dtos.Engagement;
using ZallaTor.Shared.Enums;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Services.AddCors(o => o.AddDefaultPolicy(p => p.WithOrigins("http://127.0.0.1:5000", "http://localhost:5000").AllowAnyHeader().AllowAnyMethod()));
var app = builder.Build();
app.UseCors();

var db = JsonSerializer.Deserialize<Db>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")), JsonSerializerOptions.Web)!;
var shift = DateTime.UtcNow.Date - db.SeededOn.Date;
db.Users.ForEach(u => u.RoleName = RoleIds.RoleOf(u.RoleId)?.ToString() ?? string.Empty);
db.Leads.ForEach(l => l.CreatedDate += shift);
db.Engagements.ForEach(e => { e.DateCreated += shift; e.DueDate += shift; });
db.Comments.ForEach(c => c.DatePosted += shift);
foreach (var a in db.Activities)
{
    var lead = db.Leads.First(l => l.CustomerId == a.CustomerId);
    a.CreatedOnUtc += shift;
    (a.FirstName, a.LastName, a.Email, a.CountryName, a.StateName, a.City, a.ZipPostalCode) =
        (lead.FirstName, lead.LastName, lead.Email, lead.CountryName, lead.StateName, lead.City, lead.ZipPostalCode);
}

var tokens = new Dictionary<string, Guid>();
var resetTokens = new Dictionary<string, Guid>();

IResult Fail(string message, int status = 400) => Results.Text(message, statusCode: status);
T Copy<T>(object value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value))!;
UserDto? CurrentUser(HttpContext http) =>
    tokens.TryGetValue(http.Request.Headers.Authorization.ToString().Replace("Bearer ", ""), out var id) ? db.Users.Find(u => u.Id == id) : null;
UserDto Me(HttpContext http) => CurrentUser(http)!;
CustomerDto Lead(CustomerDto lead)
{
    lead.Company = db.Companies.Find(c => c.Id == lead.CompanyId)?.Name ?? string.Empty;
    lead.RecentActivityDateTime = db.Activities.Where(a => a.CustomerId == lead.CustomerId).Max(a => (DateTime?)a.CreatedOnUtc);
    return lead;
}
List<CustomerWebActivityDto> Activities(Func<CustomerWebActivityDto, bool> filter)
{
    var list = db.Activities.Where(filter).OrderByDescending(a => a.CreatedOnUtc).ToList();
    list.ForEach(a => a.Company = Lead(db.Leads.First(l => l.CustomerId == a.CustomerId)).Company);
    return list;
}
List<UserDto> Team(Guid companyId) => db.Teams.TryGetValue(companyId, out var ids) ? db.Users.Where(u => ids.Contains(u.Id)).ToList() : [];
decimal Variance(int current, int previous) => previous == 0 ? (current > 0 ? 100 : 0) : Math.Round((current - previous) * 100m / previous, 2);

var auth = app.MapGroup("/api/auth");
auth.MapPost("signin", (SignInRequestDto request) =>
{
    var user = db.Users.Find(u => u.Email.Equals(request.EmailAddress, StringComparison.OrdinalIgnoreCase));
    if (user is null || db.Passwords.GetValueOrDefault(user.Id) != request.Password) return Fail("Invalid email address or password!", 401);
    var response = Copy<SignInResponseDto>(user);
    response.JwToken = Guid.NewGuid().ToString("N");
    tokens[response.JwToken] = user.Id;
    return Results.Ok(response);
});
auth.MapPost("password-reset", (string email) =>
{
    var user = db.Users.Find(u => u.Email.Equals(email, StringComparison.OrdinalIgnoreCase));
    if (user is null) return Fail("No user is registered with this email address!", 404);
    var token = Guid.NewGuid().ToString("N");
    resetTokens[token] = user.Id;
    Console.WriteLine($"Password reset link for {user.Email}: http://127.0.0.1:5000/account/resetpassword/{token}");
    return Results.Ok(new PasswordResetResponseDto { Status = true });
});
auth.MapGet("password-reset/{token}", (string token) => resetTokens.TryGetValue(token, out var id)
    ? Results.Ok(new PasswordResetTokenDto { Token = token, Email = db.Users.Find(u => u.Id == id)!.Email })
    : Fail("Invalid token or token has expired!"));
auth.MapPost("reset-password", (PasswordResetTokenDto request) =>
{
    if (!resetTokens.Remove(request.Token, out var id)) return Fail("Invalid token or token has expired!");
    var message = request.ValidateNewPassword();
    if (message.Length > 0) return Fail(message);
    db.Passwords[id] = request.NewPassword;
    return Results.Ok(new PasswordResetTokenDto { Email = request.Email });
});
auth.MapGet("roles", () => RoleIds.All.Select(x => new UserRoleDto { Id = x.Value, Name = x.Key.ToString() }));

var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
    CurrentUser(context.HttpContext) is null ? Fail("Your session has expired, please sign in.", 401) : await next(context));

api.MapGet("user/currentuser", (HttpContext http) => Me(http));
api.MapGet("user", () => db.Users);
api.MapPost("user", (UserDto user) =>
{
    if (user.Id == Guid.Empty) user.Id = Guid.NewGuid();
    user.RoleName = RoleIds.RoleOf(user.RoleId)?.ToString() ?? string.Empty;
    user.UserTerritories.ForEach(t => t.UserId = user.Id);
    db.Users.RemoveAll(u => u.Id == user.Id);
    db.Users.Add(user);
    return user;
});
api.MapPost("user/changepassword", (ChangePasswordRequestDto request, HttpContext http) =>
{
    var user = Me(http);
    if (db.Passwords.GetValueOrDefault(user.Id) != request.OldPassword) return Fail("Your current password is not correct!");
    if (string.IsNullOrEmpty(request.NewPassword) || request.NewPassword != request.ConfirmedPassword) return Fail("Your new passwords did not match!");
    db.Passwords[user.Id] = request.NewPassword;
    return Results.Ok(user);
});

api.MapGet("market-area", () => db.MarketAreas);

api.MapGet("company", () => db.Companies);
api.MapGet("company/unmapped", () => db.Companies.Where(c => c.TerritoryId is null));
api.MapPost("company/map", (CompanyDto request) =>
{
    var company = db.Companies.Find(c => c.Id == request.Id);
    if (company is null) return Fail("Company not found!", 404);
    (company.MarketAreaId, company.RegionId, company.TerritoryId, company.DisableTracking) =
        (request.MarketAreaId, request.RegionId, request.TerritoryId, request.DisableTracking);
    return Results.Ok(company);
});
api.MapGet("company/{id:guid}/leads", (Guid id) => db.Leads.Where(l => l.CompanyId == id).Select(Lead));
api.MapGet("company/{id:guid}/accessible-users", (Guid id) => Team(id));
api.MapGet("company/{id:guid}/inaccessible-users", (Guid id, string? search) => db.Users.Where(u => !Team(id).Any(t => t.Id == u.Id)
    && $"{u.FirstName} {u.LastName} {u.Email}".Contains(search ?? string.Empty, StringComparison.OrdinalIgnoreCase)));
api.MapPost("company/add-special-account", (CompanySpecialAccountRequestDto request) =>
{
    var team = db.Teams.TryGetValue(request.CompanyId, out var ids) ? ids : db.Teams[request.CompanyId] = [];
    if (!team.Contains(request.UserId)) team.Add(request.UserId);
    return Team(request.CompanyId);
});
api.MapPost("company/remove-special-account", (CompanySpecialAccountRequestDto request) =>
{
    db.Teams.GetValueOrDefault(request.CompanyId)?.Remove(request.UserId);
    return Team(request.CompanyId);
});

api.MapGet("analytics/lead", () => db.Leads.Select(Lead));
api.MapGet("analytics/lead/unassigned", () => db.Leads.Where(l => db.Companies.Find(c => c.Id == l.CompanyId)?.TerritoryId is null).Select(Lead));
api.MapGet("analytics/lead/{customerId:int}", (int customerId) =>
    db.Leads.Find(l => l.CustomerId == customerId) is { } lead ? Results.Ok(Lead(lead)) : Fail("Lead not found!", 404));
api.MapGet("analytics/lead/{customerId:int}/activities", (int customerId) => Activities(a => a.CustomerId == customerId));
api.MapGet("analytics/company/{id:guid}/activities", (Guid id) =>
    Activities(a => db.Leads.Any(l => l.CompanyId == id && l.CustomerId == a.CustomerId)));
api.MapGet("analytics/engagement/{id:guid}/activities", (Guid id) => Activities(a => a.EngagementId == id));
api.MapPost("analytics/report", (ReportRequestDto request) =>
    Activities(a => a.CreatedOnUtc.Date >= request.StartDate.Date && a.CreatedOnUtc.Date <= request.EndDate.Date));
api.MapGet("analytics/dashboard/statistics", () =>
{
    var today = DateTime.UtcNow.Date;
    var week = today.StartOfWeek(DayOfWeek.Sunday);
    var month = new DateTime(today.Year, today.Month, 1);
    int Leads(DateTime from, DateTime to) => db.Activities.Where(a => a.CreatedOnUtc >= from && a.CreatedOnUtc < to).Select(a => a.CustomerId).Distinct().Count();
    int Count(DateTime from, DateTime to) => db.Activities.Count(a => a.CreatedOnUtc >= from && a.CreatedOnUtc < to);
    var statistics = new DashboardStatisticsDto
    {
        WeeklyLeadsKnownCount = Leads(week, DateTime.MaxValue),
        WeeklyLeadsLastWeekCount = Leads(week.AddDays(-7), week),
        CurrentMonthActivitiesKnownCount = Count(month, DateTime.MaxValue),
        LastMonthActivitiesKnownCount = Count(month.AddMonths(-1), month),
    };
    statistics.LeadsActivityVariance = Variance(statistics.WeeklyLeadsKnownCount, statistics.WeeklyLeadsLastWeekCount);
    statistics.MonthlyActivityVariance = Variance(statistics.CurrentMonthActivitiesKnownCount, statistics.LastMonthActivitiesKnownCount);
    return statistics;
});

api.MapGet("comment/{refId:guid}", (Guid refId) =>
    db.Comments.Where(c => c.LeadId == refId || c.CompanyId == refId || c.EngagementId == refId).OrderByDescending(c => c.DatePosted));
api.MapGet("comment/byCustomerId/{id:int}", (int id) =>
    db.Comments.Where(c => c.LeadId != null && c.LeadId == db.Leads.Find(l => l.CustomerId == id)?.Id).OrderByDescending(c => c.DatePosted));
api.MapPost("comment", (PostCommentRequestDto request, HttpContext http) =>
{
    if (string.IsNullOrWhiteSpace(request.Message)) return Fail("Empty comment not allowed");
    var user = Me(http);
    var comment = new Comment { LeadId = request.LeadId, CompanyId = request.CompanyId, EngagementId = request.EngagementId,
        FullName = $"{user.FirstName} {user.LastName}", Message = request.Message.Trim(), DatePosted = DateTime.UtcNow };
    db.Comments.Add(comment);
    return Results.Ok(comment);
});

api.MapGet("engagement", () => db.Engagements.OrderByDescending(e => e.DateCreated));
api.MapPost("engagement", (CreateEngagementRequestDto request, HttpContext http) =>
{
    var actionType = db.ActionTypes.Find(t => t.Id == request.ActionType);
    var activities = db.Activities.Where(a => a.EntryId is { } id && request.ActivityIds.Contains(id)).ToList();
    if (actionType is null || activities.Count == 0) return Fail("An action type and at least one activity are required!");
    var user = Me(http);
    var engagement = new EngagementDto
    {
        Id = Guid.NewGuid(), DateCreated = DateTime.UtcNow, ActionTypeName = actionType.Name, Status = EnumEngagementStatus.Pending,
        CompanyName = Lead(db.Leads.First(l => l.CustomerId == activities[0].CustomerId)).Company,
        AssignedByName = $"{user.FirstName} {user.LastName}", ExtraNote = request.ExtraNote, DueDate = request.DueDate,
    };
    db.Engagements.Add(engagement);
    activities.ForEach(a => a.EngagementId = engagement.Id);
    return Results.Ok(request);
});
api.MapGet("engagement/engagement-action-type", () => db.ActionTypes);
api.MapPost("engagement/engagement-action-type", (string name) =>
{
    name = name.Sanitize();
    if (name.Length == 0) return Fail("New action type name cannot be empty!");
    var actionType = new EngagementActionTypeDto { Id = Guid.NewGuid(), Name = name };
    db.ActionTypes.Add(actionType);
    return Results.Ok(actionType);
});
api.MapGet("engagement/status-types", () => Results.Json(string.Join(", ", Enum.GetNames<EnumEngagementStatus>())));
api.MapGet("engagement/statistics", () => new EngagementStatisticDto { Pending = db.Engagements.Count(e => e.Status == EnumEngagementStatus.Pending) });
api.MapPost("engagement/update-status", (EngagementUpdateStatusDto request) =>
{
    var engagement = db.Engagements.Find(e => e.Id == request.Id);
    if (engagement is null) return Fail("Engagement not found!", 404);
    engagement.Status = request.Status;
    return Results.Ok(engagement);
});

app.Run();

class Db
{
    public DateTime SeededOn { get; set; }
    public List<MarketAreaDto> MarketAreas { get; set; } = [];
    public List<UserDto> Users { get; set; } = [];
    public Dictionary<Guid, string> Passwords { get; set; } = [];
    public List<CompanyDto> Companies { get; set; } = [];
    public Dictionary<Guid, List<Guid>> Teams { get; set; } = [];
    public List<CustomerDto> Leads { get; set; } = [];
    public List<CustomerWebActivityDto> Activities { get; set; } = [];
    public List<EngagementActionTypeDto> ActionTypes { get; set; } = [];
    public List<EngagementDto> Engagements { get; set; } = [];
    public List<Comment> Comments { get; set; } = [];
}

class Comment : CommentDto
{
    public Guid? LeadId { get; set; }
    public Guid? CompanyId { get; set; }
    public Guid? EngagementId { get; set; }
}

public partial class Program { }
