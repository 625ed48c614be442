// Stand-in for the GUI library's link between branches and issue tracker tasks: a task's branch is
// the tracker's prefix plus the task id, and a branch made for a task can mark it as open.
using Codice.Client.IssueTracker;

namespace PlasticGui.WorkspaceWindow.IssueTrackers
{
    public class TaskToMarkAsOpenData
    {
        public IPlasticIssueTrackerExtension Extension { get; private set; }
        public string TaskId { get; private set; }
        public string User { get; private set; }

        public TaskToMarkAsOpenData(IPlasticIssueTrackerExtension extension, string taskId, string user)
        {
            Extension = extension;
            TaskId = taskId;
            User = user;
        }
    }

    public static class IssueTrackerExtensionTaskIdParser
    {
        public static string GetPrintableBranchName(IIssueTrackerExtension issueTracker, string taskId)
        {
            return issueTracker.Extension.GetBranchPrefix() + taskId;
        }

        public static string GetTaskIdToMarkAsOpen(IIssueTrackerExtension issueTracker, string branchName)
        {
            string prefix = issueTracker.Extension.GetBranchPrefix() ?? string.Empty;

            return branchName != null && branchName.StartsWith(prefix) ?
                branchName.Substring(prefix.Length) : branchName;
        }

        public static string GetIssueTrackerUser(IIssueTrackerExtension issueTracker)
        {
            return issueTracker.User;
        }
    }
}
