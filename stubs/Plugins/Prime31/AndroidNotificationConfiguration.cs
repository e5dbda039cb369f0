// Stand-in for the Prime31 Etcetera plug-in's AndroidNotificationConfiguration, so the game's code runs here.

namespace Prime31
{
    /// <summary>A local notification to show secondsFromNow seconds from scheduling.</summary>
    public class AndroidNotificationConfiguration
    {
        public long secondsFromNow;
        public string title;
        public string subtitle;
        public string tickerText;

        public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
        {
            this.secondsFromNow = secondsFromNow;
            this.title = title;
            this.subtitle = subtitle;
            this.tickerText = tickerText;
        }
    }
}
