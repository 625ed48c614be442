// Stands in for the GUI library's filter rules of the shown workspace (ignored, hidden and
// cloaked paths), read again from the workspace's rule files before each refresh.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow
{
    public class FilterManager
    {
        public static FilterManager Get()
        {
            return mInstance;
        }

        public void Reload(WorkspaceInfo wkInfo)
        {
            Dictionary<string, List<string>> rules = new Dictionary<string, List<string>>();

            foreach (string file in RULE_FILES)
                rules[file] = ReadRules(Path.Combine(wkInfo.ClientPath, file));

            lock (mLock)
                mRules = rules;
        }

        public List<string> GetRules(string ruleFile)
        {
            lock (mLock)
            {
                List<string> result;
                return mRules.TryGetValue(ruleFile, out result) ? result : new List<string>();
            }
        }

        static List<string> ReadRules(string file)
        {
            if (!File.Exists(file))
                return new List<string>();

            return File.ReadAllLines(file)
                .Select(l => l.Trim())
                .Where(l => l.Length > 0 && !l.StartsWith("#"))
                .ToList();
        }

        readonly object mLock = new object();
        Dictionary<string, List<string>> mRules = new Dictionary<string, List<string>>();

        static readonly string[] RULE_FILES = { "ignore.conf", "hidden_changes.conf", "cloaked.conf" };
        static readonly FilterManager mInstance = new FilterManager();
    }
}
