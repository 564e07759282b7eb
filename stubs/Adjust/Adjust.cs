// Stand-in for the Adjust install-tracking SDK (com.adjust.sdk): records the configuration it was
// started with and sends nothing.
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Sandbox,
        Production
    }

    public enum AdjustLogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error,
        Assert,
        Suppress
    }

    public class AdjustConfig
    {
        public AdjustConfig(string appToken, AdjustEnvironment environment)
        {
            AppToken = appToken;
            Environment = environment;
            LogLevel = AdjustLogLevel.Info;
        }

        public string AppToken { get; private set; }
        public AdjustEnvironment Environment { get; private set; }
        public bool StartAutomatically { get; private set; }
        public AdjustLogLevel LogLevel { get; private set; }

        public void setStartAutomatically(bool startAutomatically)
        {
            StartAutomatically = startAutomatically;
        }

        public void setLogLevel(AdjustLogLevel logLevel)
        {
            LogLevel = logLevel;
        }
    }

    public static class Adjust
    {
        // Every configuration passed to start, oldest first; StartedConfig is the latest.
        public static readonly List<AdjustConfig> Starts = new List<AdjustConfig>();

        public static AdjustConfig StartedConfig
        {
            get { return Starts.Count == 0 ? null : Starts[Starts.Count - 1]; }
        }

        public static void start(AdjustConfig config)
        {
            Starts.Add(config);
        }
    }
}
