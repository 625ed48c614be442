// Stands in for the GUI library's issue tracker of each repository, asked once and kept.
using System.Collections.Generic;

using Codice.Client.BaseCommands.Config;
using Codice.CM.Common;

namespace PlasticGui
{
    public static class IssueTrackerExtensionCache
    {
        public static IssueTrackerExtension GetIssueTracker(
            IGlobalConfig globalConfig, RepositorySpec repSpec)
        {
            string key = repSpec.ToString();

            lock (mCache)
            {
                IssueTrackerExtension result;
                if (!mCache.TryGetValue(key, out result))
                {
                    result = (IssueTrackerExtension)Plastic.API.GetIssueTracker(globalConfig, repSpec);
                    mCache.Add(key, result);
                }
                return result;
            }
        }

        static readonly Dictionary<string, IssueTrackerExtension> mCache =
            new Dictionary<string, IssueTrackerExtension>();
    }
}
