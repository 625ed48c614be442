// Stand-in for the client library's issue tracker extension contract: the tasks a tracker holds.
using System.Collections.Generic;

namespace Codice.Client.IssueTracker
{
    public class PlasticTask
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Owner { get; set; }
        public string Status { get; set; }
        public string Description { get; set; }
    }

    // How a repository's tracker links tasks: to branches (issue tracker, or extended with the
    // tasks of many branches), to each checkin (explicit), or asked online.
    public enum ExtensionWorkingMode
    {
        None,
        IssueTracker,
        Extended,
        Explicit,
        Online,
        // The branch explorer's tooltips name the branch-task mode so.
        Active = IssueTracker
    }

    public interface IPlasticIssueTrackerExtension
    {
        string GetBranchPrefix();
        PlasticTask GetTaskForBranch(string fullBranchName);
        Dictionary<string, PlasticTask> GetTasksForBranches(List<string> fullBranchNames);
        List<PlasticTask> GetPendingTasks(string assignee);
        void MarkTaskAsOpen(string taskId, string assignee);
        void OpenTaskExternally(string taskId);
    }
}
