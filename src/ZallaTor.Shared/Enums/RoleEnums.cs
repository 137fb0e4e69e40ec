/*
 * Names the user roles and ties each to a fixed role id, so a RoleId from a UserDto can be turned
 * back into a role.
 */
namespace ZallaTor.Shared.Enums;

public enum RoleEnums
{
    Admin,
    BD,
    RSM,
    MANUFACTURER,
    Reseller,
    PowerUser
}

// The one place that knows which role id stands for which role.
public static class RoleIds
{
    public static readonly IReadOnlyDictionary<RoleEnums, Guid> All = new Dictionary<RoleEnums, Guid>
    {
        [RoleEnums.Admin] = Guid.Parse("a768e134-bb46-4e1a-8fb9-8192fa6fe94d"),
        [RoleEnums.BD] = Guid.Parse("47d5c1bb-5d31-4211-bf79-f34d57a3ff2c"),
        [RoleEnums.RSM] = Guid.Parse("6d3ed8cf-8164-49d6-94eb-d912a19a357b"),
        [RoleEnums.MANUFACTURER] = Guid.Parse("5f5849b5-6f5d-4e1f-aa72-33699d8daece"),
        [RoleEnums.Reseller] = Guid.Parse("cd9afc4a-cdf1-4b03-8c64-c973a53694d6"),
        [RoleEnums.PowerUser] = Guid.Parse("5e746774-70ff-4575-b731-1d7c498dc89a"),
    };

    /// <summary>
    /// Scans the six pairs for a matching id and returns its role. The cast to a nullable makes
    /// FirstOrDefault yield null, not Admin, when nothing matches.
    /// </summary>
    public static RoleEnums? RoleOf(Guid roleId) => All.Where(x => x.Value == roleId).Select(x => (RoleEnums?)x.Key).FirstOrDefault();
}
