/*
 * Static event bus keyed by type. Each event type T gets its own static delegate in the nested
 * generic class, so Attach, Detach and Send for one type never touch another type's listeners.
 */
using UnityEngine;
public partial class EventManager
{
    public delegate void EventDelegate<T>(T e) where T : IEvent;
    class EventMethodListener<T> where T : IEvent
    {
        public static EventDelegate<T> method;
    }
    public static void Attach<T>(EventDelegate<T> method) where T : IEvent
    {
        EventMethodListener<T>.method += method;
    }

    public static void Detach<T>(EventDelegate<T> method) where T : IEvent
    {
        EventMethodListener<T>.method -= method;
    }

    public static void Send<T>(T evnt) where T : IEvent
    {
        // With no listener attached, Send does nothing.
        if(EventMethodListener<T>.method!=null)
        {
            EventMethodListener<T>.method(evnt);
        }
    }

	public static void SendDelayed<T>(T evnt, float delay) where T : IEvent
	{
		// Gives the event, a closure that calls Send, and the delay to a component on a new scene
		// object.
		GameObject go = new GameObject("DelayedEventSender");
		DelayedEventSender sender = go.AddComponent<DelayedEventSender>();
		sender.evnt = evnt;
		sender.send = () => Send(evnt);
		sender.delay = delay;
	}

}
