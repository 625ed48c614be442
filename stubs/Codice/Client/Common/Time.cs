// Stand-in for the client library's relative time texts ("5 minutes ago").
using System;

using PlasticGui;

namespace Codice.Client.Common
{
    public static class Time
    {
        public static string GetTimeAgoTooltip(DateTime date, string dateFormat)
        {
            return date.ToString(dateFormat);
        }

        public static string GetTimeAgoString(DateTime date)
        {
            DateTime now = date.Kind == DateTimeKind.Utc ? DateTime.UtcNow : DateTime.Now;
            TimeSpan elapsed = now - date;

            if (elapsed.TotalMinutes < 1)
                return PlasticLocalization.GetString(PlasticLocalization.Name.TimeAgoJustNow);

            if (elapsed.TotalHours < 1)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.TimeAgoMinutes, (int)elapsed.TotalMinutes);

            if (elapsed.TotalDays < 1)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.TimeAgoHours, (int)elapsed.TotalHours);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.TimeAgoDays, (int)elapsed.TotalDays);
        }
    }
}
