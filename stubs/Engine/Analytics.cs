// Stand-in of Unity Analytics (AnalyticsEvent writes each event to the log) and of the
// UnityEngine.Playables namespace.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public enum ScreenName { None, Main, Settings, Map, Lose, Win, Credits, Title, IAPPromo, CrossPromo, FeaturePromo, Hint, Pause, Inventory, Leaderboard, Achievements, Lobby }

    public static class AnalyticsEvent
    {
        /// <summary>Prints "[Analytics] NAME key=value ...".</summary>
        public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null)
        {
            string line = "[Analytics] " + eventName;
            if (eventData != null && eventData.Count > 0)
                line += " " + string.Join(" ", eventData.Select(p => p.Key + "=" + System.Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
            EngineLoop.Print(line);
            // The result is always Ok and nothing is sent to a service. Unity's call can instead
            // return a status such as AnalyticsDisabled or NotInitialized.
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult ScreenVisit(ScreenName screenName, IDictionary<string, object> eventData = null) =>
            ScreenVisit(screenName.ToString(), eventData);

        public static AnalyticsResult ScreenVisit(string screenName, IDictionary<string, object> eventData = null)
        {
            var data = new Dictionary<string, object> { ["screen_name"] = screenName };
            if (eventData != null)
                foreach (var pair in eventData) data[pair.Key] = pair.Value;
            return Custom("screen_visit", data);
        }
    }
}

namespace UnityEngine.Playables
{
    /// <summary>
    /// Empty in this stub. Unity's PlayableDirector has members such as Play, Stop and
    /// playableAsset, none of which exist here.
    /// </summary>
    public class PlayableDirector : Behaviour { }
}
