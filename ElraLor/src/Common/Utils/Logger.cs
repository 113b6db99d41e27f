/*
 * Sends events to App Center Analytics and handled exceptions to App Center Crashes. Both methods
 * attach the local date, the class and method names, and App.CurrentUserId as properties. Each one
 * wraps its call in a catch-all, so a logging failure is never passed on to the caller.
 */
using ElraLor.Common.Constants;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;

namespace ElraLor.Common.Utils
{
    public static class Logger
    {
        public static void LogEvent(string eventMessage, string methodName, string className)
        {
            try
            {
                // When the setting is on, a sortable local timestamp precedes the message, which
                // makes the event name itself unique.
                if (ApplicationSettings.IncludeDateTimeInLogs) eventMessage = $"{DateTime.Now.ToString("yyyyMMddHHmmssFFF")} {eventMessage}";
                // The event message is used as the event name, and the context goes into the
                // properties dictionary.
                Analytics.TrackEvent(eventMessage, new Dictionary<string, string> { { "Date",DateTime.Now.ToString() },{ "ClassName", className }, { "MethodName", methodName }, { "CurrentUserId", App.CurrentUserId } });
            }
            catch
            {
                // nothing to do here, there is no way to track
            }
        }

        public static void LogException(Exception ex, string methodName, string className, string extraInfo = "")
        {
            try
            {
                // extraInfo defaults to an empty string, so that property is always sent, even
                // when it has no content.
                Crashes.TrackError(ex, new Dictionary<string, string> { { "Date", DateTime.Now.ToString() }, { "ClassName", className }, { "MethodName", methodName }, { "CurrentUserId", App.CurrentUserId },  { "extraInfo", extraInfo } });
            }
            catch
            {
                // nothing to do here, there is no way to track
            }
        }
    }
}
