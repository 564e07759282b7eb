/*
 * Checks low-level pieces on their own: the event bus's built-in self test, the delayed delivery
 * of a typed event to an attached listener, and the parsing of a WWW-Authenticate header into a
 * scheme and lowercased parameter names with their values.
 */
using System.Linq;
using BestHTTP.Extensions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FoundationTests
    {
        private class Ping : EventManager.IEvent
        {
            public int value;
        }

        [Fact]
        public void EventBusSelfTestRunsAtStart()
        {
            Assert.Equal(0, Host.Program.RunSelfTest());
        }

        [Fact]
        public void SendDelayedReachesTypedListenerAfterDelay()
        {
            EngineHost.Reset();
            int got = 0;
            EventManager.EventDelegate<Ping> listener = e => got = e.value;
            EventManager.Attach(listener);
            try
            {
                // With a 0.5 s delay the listener has nothing at 0.3 s and gets 7 by 0.7 s. The
                // object that sends the delayed event is gone after delivery.
                EventManager.SendDelayed(new Ping { value = 7 }, 0.5f);
                EngineHost.RunSeconds(0.3f);
                Assert.Equal(0, got);
                EngineHost.RunSeconds(0.4f);
                Assert.Equal(7, got);
                Assert.Null(GameObject.Find("DelayedEventSender"));
            }
            finally
            {
                // The listener is detached in finally, so a failed assertion does not leave it
                // attached for other tests.
                EventManager.Detach(listener);
            }
        }

        [Fact]
        public void AuthenticateHeaderGivesSchemeThenQuotedAndPlainValues()
        {
            var parser = new WWWAuthenticateHeaderParser("Digest realm=\"test realm\", QOP=auth, nonce=\"abc\"");
            // The scheme comes first with a null value. Parameter names are lowercased (QOP
            // becomes qop), and quotes are taken off quoted values.
            Assert.Equal(new[] { "digest", "realm", "qop", "nonce" }, parser.Values.Select(v => v.Key));
            Assert.Equal(new[] { null, "test realm", "auth", "abc" }, parser.Values.Select(v => v.Value));
            Assert.Empty(new WWWAuthenticateHeaderParser(null).Values);
            // A parameter without '=' has an empty value; a header of spaces ends where the text does.
            Assert.Equal(new[] { null, "" }, new WWWAuthenticateHeaderParser("Negotiate abc123").Values.Select(v => v.Value));
            Assert.Equal(new[] { "", "" }, new WWWAuthenticateHeaderParser("   ").Values.Select(v => v.Key));
        }
    }
}
