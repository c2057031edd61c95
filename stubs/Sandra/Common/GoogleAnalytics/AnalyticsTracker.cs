// Stand-in for the analytics service, which is not part of this program: it writes each event
// through Trace and sends nothing.
using System.Diagnostics;

namespace Sandra.Common.GoogleAnalytics
{
    public enum ScreensAnalytics
    {
        MainWindow
    }

    public enum CategoryAnalytics
    {
        General
    }

    public enum ActionAnalytics
    {
        HoverClick
    }

    public class AnalyticsTracker
    {
        public static readonly AnalyticsTracker Current = new AnalyticsTracker();

        public void SendEvent(ScreensAnalytics screen, CategoryAnalytics category, ActionAnalytics action, string label)
        {
            Trace.WriteLine("Analytics: " + screen + " " + category + " " + action + " " + label);
        }
    }
}
