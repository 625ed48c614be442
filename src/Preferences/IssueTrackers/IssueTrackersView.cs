using Codice.CM.Common;

using PlasticGui;

namespace PlasticAvalonia.Preferences.IssueTrackers
{
    /// <summary>
    /// The issue trackers of the preferences. The stand-in server offers no tracker to configure,
    /// so its listeners are kept for when one is chosen for a workspace.
    /// </summary>
    internal static class IssueTrackersView
    {
        internal interface IIssueTrackerExtensionListener
        {
            void OnIssueTrackerExtensionChanged(WorkspaceInfo wkInfo, IssueTrackerExtension extension);
        }
    }
}
