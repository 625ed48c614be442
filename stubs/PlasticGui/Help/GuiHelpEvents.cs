// Stand-in for the GUI library's record of the help events a user has reached, with when.
using System;
using System.Collections.Generic;

namespace PlasticGui.Help
{
    public class GuiHelpEvents
    {
        public void AddGuiEvent(string eventName, DateTime time)
        {
            lock (mEvents)
            {
                if (!mEvents.ContainsKey(eventName))
                    mEvents[eventName] = time;
            }
        }

        public bool HasEvent(string eventName)
        {
            lock (mEvents)
                return mEvents.ContainsKey(eventName);
        }

        readonly Dictionary<string, DateTime> mEvents = new Dictionary<string, DateTime>();
    }
}
