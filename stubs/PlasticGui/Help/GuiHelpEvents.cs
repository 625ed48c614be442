// Stand-in for the GUI library's record of the help events a user has reached, with when.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace PlasticGui.Help
{
    public class GuiHelpEvents
    {
        // One event a line: its name, a tab and the time it was first reached.
        public static GuiHelpEvents InitFromFile(string path)
        {
            GuiHelpEvents result = new GuiHelpEvents();

            if (!File.Exists(path))
                return result;

            foreach (string line in File.ReadAllLines(path))
            {
                string[] fields = line.Split('\t');
                DateTime time;
                if (fields.Length == 2 && DateTime.TryParse(
                        fields[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time))
                    result.AddGuiEvent(fields[0], time);
            }

            return result;
        }

        public void SaveToFile(string path)
        {
            List<string> lines = new List<string>();
            lock (mEvents)
            {
                foreach (KeyValuePair<string, DateTime> guiEvent in mEvents)
                    lines.Add(guiEvent.Key + "\t" + guiEvent.Value.ToString("o", CultureInfo.InvariantCulture));
            }

            File.WriteAllLines(path, lines);
        }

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
