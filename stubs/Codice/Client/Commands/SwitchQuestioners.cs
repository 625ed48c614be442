// Stand-in for the client library's questions asked while switching a workspace that has
// pending changes: shelve them or bring them along, and apply a shelve that conflicts.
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
