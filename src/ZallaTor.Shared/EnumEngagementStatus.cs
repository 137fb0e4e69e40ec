/*
 * Lists the states an engagement can be in; Pending, being first, is the default value.
 */
namespace ZallaTor.Domain.Shared;

public enum EnumEngagementStatus
{
    Pending,
    Completed,
    Suspended
}
