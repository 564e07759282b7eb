using System;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The start: does the engine's part. It builds the scenes' root objects with the game's own
    /// components, runs the frames and shows what the player sees. It holds no game logic.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            return RunSelfTest();
        }

        /// <summary>
        /// Builds a scene holding the UnitTests component and runs frames: its Start runs the event
        /// bus self-test. Gives 1 when that throws.
        /// </summary>
        public static int RunSelfTest()
        {
            EngineHost.Reset();
            bool throws = EngineHost.ThrowExceptions;
            EngineHost.ThrowExceptions = true;
            try
            {
                new GameObject("UnitTests").AddComponent<UnitTests>();
                EngineHost.RunFrames(2);
                Console.WriteLine("Self-test: event bus ok");
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("Self-test failed: " + (e.InnerException ?? e).Message);
                return 1;
            }
            finally
            {
                EngineHost.ThrowExceptions = throws;
            }
        }
    }
}
