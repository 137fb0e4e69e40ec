/*
 * Holds user, role, territory, sign-in and password-reset payloads. UserDto maps its RoleId to a
 * RoleEnums value through RoleIds, and it can copy itself through a JSON round trip.
 * SignInResponseDto adds the token to the user fields. PasswordResetTokenDto checks the new
 * password before it is sent.
 */
using System.Text.Json;
using ZallaTor.Shared.Enums;

namespace ZallaTor.Shared.Dtos;

public class UserDto
{
    public Guid Id { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string? PhoneNumber { get; set; }
    public Guid RoleId { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public Guid MarketAreaId { get; set; }
    public Guid RegionId { get; set; }
    public Guid TerritoryId { get; set; }
    public List<UserTerritoryDto> UserTerritories { get; set; } = new();

    /// <summary>
    /// Null when RoleId matches none of the ids in RoleIds.All.
    /// </summary>
    public RoleEnums? UserRole => RoleIds.RoleOf(RoleId);

    /// <summary>
    /// Round-trips through JSON, so the copy shares no lists with the original. Only members that
    /// System.Text.Json both writes and reads are carried over; the read-only UserRole is
    /// recomputed from RoleId.
    /// </summary>
    public UserDto DeepCopy() => JsonSerializer.Deserialize<UserDto>(JsonSerializer.Serialize(this))!;
}

public class UserRoleDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class UserTerritoryDto
{
    public Guid UserId { get; set; }
    public Guid TerritoryId { get; set; }
    public Guid TerritoryZipcodeId { get; set; }
    public string TerritoryName { get; set; } = string.Empty;
    public string ZipFrom { get; set; } = string.Empty;
    public string ZipThru { get; set; } = string.Empty;

    /// <summary>
    /// Fills this instance rather than making a new one, and returns it for chaining, as in new
    /// UserTerritoryDto().Create(...).
    /// </summary>
    public UserTerritoryDto Create(Guid userId, Guid territoryId, Guid territoryZipcodeId, string territoryName, string zipFrom, string zipThru)
    {
        UserId = userId;
        TerritoryId = territoryId;
        TerritoryZipcodeId = territoryZipcodeId;
        TerritoryName = territoryName;
        ZipFrom = zipFrom;
        ZipThru = zipThru;
        return this;
    }
}

public class SignInRequestDto
{
    public string EmailAddress { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}

public class SignInResponseDto : UserDto
{
    /// <summary>
    /// Null when the reply carries no token.
    /// </summary>
    public string? JwToken { get; set; }
}

public class PasswordResetResponseDto
{
    public bool Status { get; set; }
}

public class PasswordResetTokenDto
{
    public string Token { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string NewPassword { get; set; } = string.Empty;
    public string ConfirmPassword { get; set; } = string.Empty;

    /// <summary>
    /// Returns an empty string when the password is valid, otherwise the message to show. Emptiness
    /// is checked first, so a blank password with a blank confirmation fails as empty instead of
    /// passing the match.
    /// </summary>
    public string ValidateNewPassword()
    {
        if (string.IsNullOrWhiteSpace(NewPassword)) return "New password cannot be empty!";
        return NewPassword == ConfirmPassword ? string.Empty : "New password and confirm password do not match!";
    }
}

public class ChangePasswordRequestDto
{
    public string OldPassword { get; set; } = string.Empty;
    public string NewPassword { get; set; } = string.Empty;
    public string ConfirmedPassword { get; set; } = string.Empty;
}
