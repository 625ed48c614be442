// Stand-in for the GUI library's in-product help of one product: it notes actions a user repeats
// quickly (a sign of frustration) so that help can be offered.
using System;
using System.Collections.Generic;

using Codice.LogWrapper;

namespace PlasticGui.Help
{
    public class GuiHelp
    {
        public static GuiHelp ForPlastic()
        {
            return mPlastic;
        }

        public void NotifyPossibleFrustration(ViewType viewType, string action, DateTime utcTime)
        {
            string key = viewType + "/" + action;

            lock (mLastTimes)
            {
                DateTime last;
                if (mLastTimes.TryGetValue(key, out last) && utcTime - last < FRUSTRATION_INTERVAL)
                    mLog.InfoFormat("Repeated '{0}' in {1}", action, viewType);

                mLastTimes[key] = utcTime;
            }
        }

        readonly Dictionary<string, DateTime> mLastTimes = new Dictionary<string, DateTime>();

        static readonly GuiHelp mPlastic = new GuiHelp();
        static readonly TimeSpan FRUSTRATION_INTERVAL = TimeSpan.FromSeconds(2);
        static readonly ILog mLog = LogManager.GetLogger("GuiHelp");
    }
}
