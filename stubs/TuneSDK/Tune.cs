// Stand-in for the TUNE measurement SDK (TuneSDK): records the calls it gets and sends nothing.
namespace TuneSDK
{
    public static class Tune
    {
        public static string AdvertiserId;
        public static string ConversionKey;
        public static bool AutomateIap;
        public static int SessionCount;

        public static void Init(string advertiserId, string conversionKey)
        {
            AdvertiserId = advertiserId;
            ConversionKey = conversionKey;
        }

        public static void AutomateIapEventMeasurement(bool automate)
        {
            AutomateIap = automate;
        }

        public static void MeasureSession()
        {
            SessionCount++;
        }
    }
}
