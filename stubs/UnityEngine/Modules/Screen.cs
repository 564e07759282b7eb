// Stand-in for Unity's Screen: a 1280 x 720 virtual screen the host may resize (SleepTimeout is in Core).
namespace UnityEngine
{
    public static class Screen
    {
        private static int s_width = 1280;
        private static int s_height = 720;

        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        // Host hook (not Unity API): resizes the virtual screen.
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
        }
    }
}
