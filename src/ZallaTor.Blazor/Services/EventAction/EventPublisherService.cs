/*
 * Both methods raise the same OnEngagementUpdated event, so subscribers cannot tell a creation
 * from an update. With no subscribers, nothing happens.
 */
namespace ZallaTor.Blazor.Services.EventAction
{
    public class EventPublisherService
    {
        public event Action OnEngagementUpdated;

        public void EngagementCreated()
        {
            OnEngagementUpdated?.Invoke();
        }

        public void EngagementUpdate()
        {
            OnEngagementUpdated?.Invoke();
        }
    }
}
