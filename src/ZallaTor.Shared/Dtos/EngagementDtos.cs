/*
 * Shapes engagement requests and replies. The create request sits in the base Dtos namespace and
 * the rest in a nested Engagement namespace, and status uses the shared EnumEngagementStatus.
 */
using ZallaTor.Domain.Shared;

namespace ZallaTor.Shared.Dtos
{
    public class CreateEngagementRequestDto
    {
        public Guid ActionType { get; set; }
        public Guid AssignTo { get; set; }
        public DateTime? DueDate { get; set; }
        public string? ExtraNote { get; set; }
        /// <summary>
        /// Starts as an empty list, so a request built without ids serializes an empty array
        /// instead of null.
        /// </summary>
        public List<Guid> ActivityIds { get; set; } = new();
    }
}

namespace ZallaTor.Shared.Dtos.Engagement
{
    public class EngagementActionTypeDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    public class EngagementDto
    {
        public Guid Id { get; set; }
        public DateTime DateCreated { get; set; }
        public string? CompanyName { get; set; }
        public string? ActionTypeName { get; set; }
        public EnumEngagementStatus Status { get; set; }
        public string? AssignedByName { get; set; }
        public string? ExtraNote { get; set; }
        public DateTime? DueDate { get; set; }
    }

    public class EngagementStatisticDto
    {
        public int Pending { get; set; }
    }

    public class EngagementUpdateStatusDto
    {
        /// <summary>
        /// Pairs an engagement id with the status to set on it.
        /// </summary>
        public Guid Id { get; set; }
        public EnumEngagementStatus Status { get; set; }
    }
}
