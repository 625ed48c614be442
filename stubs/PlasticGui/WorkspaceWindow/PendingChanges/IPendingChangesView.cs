// Stand-in for the GUI library's contract of the pending changes view that its operations clear
// after a checkin or shelve, and the task links a checkin carries (none without an issue tracker).
using System.Collections.Generic;

using Codice.Client.Commands;
using Codice.Client.IssueTracker;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public delegate void SuccessOperationDelegateForCreatedChangeset(
        RepositorySpec repSpec, long createdChangesetId);

    public interface IPendingChangesView
    {
        void ClearComments();
        void CleanCheckedElements(List<ChangeInfo> checkedChanges);
        void CleanLinkedTasks();

        // A view that can't ask the user gets no match.
        SearchMatchesData AskForMatches(string changePath)
        {
            return null;
        }
    }

    public class TaskToBeLinkedData
    {
        public IIssueTrackerExtension IssueTrackerExtension { get; private set; }
        public List<PlasticTask> Tasks { get; private set; }
        public List<string> MarkAsOpenTasks { get; private set; }
        public string User { get; private set; }

        public TaskToBeLinkedData(
            IIssueTrackerExtension issueTrackerExtension,
            List<PlasticTask> tasks,
            List<string> markAsOpenTasks,
            string user)
        {
            IssueTrackerExtension = issueTrackerExtension;
            Tasks = tasks;
            MarkAsOpenTasks = markAsOpenTasks;
            User = user;
        }
    }
}
