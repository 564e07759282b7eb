/*
 * Checks EventManager attach, send and detach on start, then logs success or throws a
 * UnityException when the handler counts come out wrong.
 */
using UnityEngine;

public partial class UnitTests : MonoBehaviour
{
	void Start ()
	{
		EventTests eventTests = new EventTests ();
		eventTests.RunTests ();
	}
	// Tests for the event manager
	private partial class EventTests
	{
		private int _a;
		private int _b;

		public void RunTests ()
		{
			EventManager.Attach<A> (OnA);
			EventManager.Attach<B> (OnB);
			EventManager.Send<B> (new B ());
			EventManager.Send<A> (new A ());
			EventManager.Detach<B> (OnB);
			EventManager.Send<B> (new B ());
			EventManager.Send<A> (new A ());

			// A is sent twice while attached, but B's second send comes after OnB is detached and
			// must not count.
			if (_a == 2 && _b == 1)
			{
				DebugWrapper.Log ("Event success!");
			}
            else
            {
				throw new UnityException ("Event testing went bad");
			}
		}

		private void OnA (A evnt)
		{
			_a++;
		}

		private void OnB (B evnt)
		{
			_b++;
		}
	}
}
