// Stands in for the client library's transfer speed and remaining time of an upload.
using System;

namespace Codice.Client.BaseCommands
{
    public static class BuildProgressSpeedAndRemainingTime
    {
        public class ProgressData
        {
            public double BytesPerSecond { get; set; }
            public TimeSpan RemainingTime { get; set; }
            public bool IsResumed { get; set; }
        }
    }
}
