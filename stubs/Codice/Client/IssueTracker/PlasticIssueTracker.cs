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

    public interface IPlasticIssueTrackerExtension
    {
        string GetBranchPrefix();
        List<PlasticTask> GetPendingTasks(string assignee);
        void MarkTaskAsOpen(string taskId, string assignee);
        void OpenTaskExternally(string taskId);
    }
}
