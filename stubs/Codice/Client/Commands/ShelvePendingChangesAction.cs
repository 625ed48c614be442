// Stand-in for the client library's switch questions: shelve the pending changes or bring them
// to the destination, and apply a shelve that conflicts with the workspace.
namespace Codice.Client.Commands
{
    public enum ShelvePendingChangesAction
    {
        Cancelled,
        Shelve,
        BringPendingChanges
    }

    public interface IShelvePendingChangesQuestioner
    {
        ShelvePendingChangesAction ShelvePendingChanges(
            string srcObject,
            string dstObject,
            bool canBringPendingChanges,
            bool warnOverwriteExistingShelves);
    }

    public interface IShelvePendingChangesQuestionerBuilder
    {
        IShelvePendingChangesQuestioner Get();
    }

    public enum ApplyShelveWithConflictsAction
    {
        None,
        ApplyWithConflicts
    }

    public interface IApplyShelveWithConflictsQuestioner
    {
        ApplyShelveWithConflictsAction ApplyShelveWithConflicts(string dstObject, long shelvesetId);
    }

    public interface IApplyShelveWithConflictsQuestionerBuilder
    {
        IApplyShelveWithConflictsQuestioner Get();
    }
}
