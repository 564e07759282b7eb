public partial class EventManager
{
    /// <summary>
    /// Marks a class as an event that can be sent through the EventManager.
    /// </summary>
    public interface IEvent
    {
    }
}
