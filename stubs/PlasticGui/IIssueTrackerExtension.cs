// Stand-in for the GUI library's issue tracker of a repository: the tracker extension configured
// for it, if any, and the user the tracker knows.
using Codice.Client.IssueTracker;

namespace PlasticGui
{
    public interface IIssueTrackerExtension
    {
        IPlasticIssueTrackerExtension Extension { get; }
        string User { get; }
        ExtensionWorkingMode GetWorkingMode();
    }

    public class IssueTrackerExtension : IIssueTrackerExtension
    {
        public IPlasticIssueTrackerExtension Extension { get; private set; }
        public string User { get; private set; }

        public string ExtensionName
        {
            get { return Extension == null ? null : Extension.GetType().Name; }
        }

        public IssueTrackerExtension(IPlasticIssueTrackerExtension extension, string user)
        {
            Extension = extension;
            User = user;
        }

        // With no tracker configured, nothing is linked.
        public ExtensionWorkingMode GetWorkingMode()
        {
            return Extension == null ? ExtensionWorkingMode.None : ExtensionWorkingMode.IssueTracker;
        }
    }
}
