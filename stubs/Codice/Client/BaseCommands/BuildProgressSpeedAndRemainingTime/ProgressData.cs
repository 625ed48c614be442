// Stands in for the client library's transfer speed and remaining time of an upload.
using System;

namespace Codice.Client.BaseCommands.BuildProgressSpeedAndRemainingTime
{
    public class ProgressData
    {
        public double BytesPerSecond { get; set; }
        public TimeSpan RemainingTime { get; set; }
        public bool IsResumed { get; set; }

        /// <summary>
        /// Speed and remaining time from what was sent since the transfer started.
        /// </summary>
        public static ProgressData Build(long transferredSize, long totalSize, TimeSpan elapsed)
        {
            ProgressData result = new ProgressData();

            if (elapsed.TotalSeconds <= 0 || transferredSize <= 0)
                return result;

            result.BytesPerSecond = transferredSize / elapsed.TotalSeconds;
            result.RemainingTime = TimeSpan.FromSeconds(
                Math.Max(0, totalSize - transferredSize) / result.BytesPerSecond);
            return result;
        }
    }
}
