public partial class UnitTests
{
    private partial class EventTests
    {
        /// <summary>
        /// Empty event types; A and B differ only by their type.
        /// </summary>
        private class A : EventManager.IEvent
        {
        }

        private class B : EventManager.IEvent
        {
        }
    }
}
