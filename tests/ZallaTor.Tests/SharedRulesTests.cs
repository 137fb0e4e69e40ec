/*
 * Unit tests of helpers in ZallaTor.Shared used by the pages: finding the territory that holds a
 * zip code, the role a RoleId maps to, the new-password and email checks, phone formatting and the
 * Sunday start of a week. The territory test builds a small tree in memory, one market area with
 * one region and two territories, and checks which territory and parent ids come back.
 */
using ZallaTor.Shared;
using ZallaTor.Shared.Dtos;
using ZallaTor.Shared.Enums;
using ZallaTor.Shared.Utils;

namespace ZallaTor.Tests;

// The rules of ZallaTor.Shared that the jobs rest on.
public class SharedRulesTests
{
    /// <summary>
    /// New ids each run; the tests only compare the ids returned with these.
    /// </summary>
    private static readonly Guid East = Guid.NewGuid(), Northeast = Guid.NewGuid(), Boston = Guid.NewGuid();

    private static List<MarketAreaDto> MarketAreas() =>
    [
        new() { Id = East, Regions = [new() { Id = Northeast, Territories =
        [
            new() { Code = 101, TerritoryZipCodes = [new() { ZipFrom = "10000", ZipTo = "14999" }] },
            new() { Id = Boston, Code = 102, TerritoryZipCodes = [new() { ZipFrom = "01000", ZipTo = "01999" }, new() { ZipFrom = "02000", ZipTo = "02799" }] },
        ] }] },
    ];

    /// <summary>
    /// 02110 lies in 02000–02799 of territory 102, and the upper bound 02799 counts as inside;
    /// 02800 is one past it, and a non-numeric code, empty and null find nothing.
    /// </summary>
    [Theory]
    [InlineData("02110", true)]
    [InlineData("02799", true)]
    [InlineData("02800", false)]
    [InlineData("M5V 2T6", false)]
    [InlineData("", false)]
    [InlineData(null, false)]
    public void ZipCodeFindsTheTerritoryWhoseRangeHoldsIt(string? postalCode, bool found)
    {
        var territory = Fns.GetTerritoryDetailFromZipcode(MarketAreas(), postalCode);

        Assert.Equal(found, territory is not null);
        if (found)
        {
            // A found territory has the ids of its market area and region filled in.
            Assert.Equal((Boston, East, Northeast), (territory!.Id, territory.MarketAreaId, territory.RegionId));
        }
    }

    [Fact]
    public void UserRoleFollowsRoleId()
    {
        // The role follows RoleId each time it is read, DeepCopy keeps it, and an empty id gives
        // no role.
        var user = new UserDto { RoleId = Guid.Parse("6d3ed8cf-8164-49d6-94eb-d912a19a357b") };
        Assert.Equal(RoleEnums.RSM, user.UserRole);

        user.RoleId = Guid.Parse("5e746774-70ff-4575-b731-1d7c498dc89a");
        Assert.Equal(RoleEnums.PowerUser, user.UserRole);
        Assert.Equal(RoleEnums.PowerUser, user.DeepCopy().UserRole);

        user.RoleId = Guid.Empty;
        Assert.Null(user.UserRole);
    }

    /// <summary>
    /// Two empty passwords are alike yet invalid; an empty message means the pair passed.
    /// </summary>
    [Theory]
    [InlineData("", "", false)]
    [InlineData("Secret1!", "Secret2!", false)]
    [InlineData("Secret1!", "Secret1!", true)]
    public void NewPasswordMustBeGivenTwiceAlike(string password, string confirm, bool valid)
    {
        var message = new PasswordResetTokenDto { NewPassword = password, ConfirmPassword = confirm }.ValidateNewPassword();
        Assert.Equal(valid, message.Length == 0);
    }

    [Theory]
    [InlineData("rita@zallator.local", true)]
    [InlineData("rita@zallator", false)]
    [InlineData("rita zallator.local", false)]
    [InlineData("", false)]
    public void ValidateEmail(string email, bool valid) => Assert.Equal(valid, Fns.ValidateEmail(email));

    /// <summary>
    /// Only ten bare digits are formatted; other text comes back as it was, and null as null.
    /// </summary>
    [Theory]
    [InlineData("5551234567", "(555) 123-4567")]
    [InlineData("555-0100", "555-0100")]
    [InlineData(null, null)]
    public void PhoneNumberFormatsTenDigitsOnly(string? phone, string? shown) => Assert.Equal(shown, Extensions.ToPhoneNumber(phone));

    /// <summary>
    /// AddHours(15) shows the time of day is dropped: a Friday goes back five days, a Saturday six,
    /// and a Sunday stays.
    /// </summary>
    [Theory]
    [InlineData("2026-12-11", "2026-12-06")]
    [InlineData("2026-12-06", "2026-12-06")]
    [InlineData("2026-12-05", "2026-11-29")]
    public void WeekStartsOnSunday(string day, string sunday) =>
        Assert.Equal(DateTime.Parse(sunday), DateTime.Parse(day).AddHours(15).StartOfWeek(DayOfWeek.Sunday));
}
