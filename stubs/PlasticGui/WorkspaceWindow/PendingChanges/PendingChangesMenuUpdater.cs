// Stands in for the GUI library's context menu of the pending changes view: what its items do,
// and which of them the selected changes allow.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public interface IPendingChangesMenuOperations
    {
        SelectedChangesGroupInfo GetSelectedChangesGroupInfo();
        void Diff();
        void Annotate();
        void History();
        void UndoChanges();
        void SearchMatches();
        void CopyFilePath(bool relativePath);
        void ApplyLocalChanges();
        void Delete();
    }

    [Flags]
    public enum PendingChangesMenuOperations
    {
        None = 0,
        CopyFilePath = 1,
        Checkout = 2,
        Undo = 4,
        Delete = 8,
        SearchForMatches = 16,
        DiffWorkspaceContent = 32,
        Annotate = 64,
        History = 128
    }

    public static class PendingChangesMenuUpdater
    {
        public static PendingChangesMenuOperations GetAvailableMenuOperations(
            SelectedChangesGroupInfo info)
        {
            List<ChangeInfo> changes = info.SelectedChanges;

            if (changes.Count == 0)
                return PendingChangesMenuOperations.None;

            PendingChangesMenuOperations result = PendingChangesMenuOperations.CopyFilePath;

            bool bAllControlled = changes.TrueForAll(c => c.IsControlled());
            bool bAnyDeleted = changes.Exists(c => (c.ChangeTypes & ChangeTypes.Deleted) != 0);

            if (bAllControlled)
                result |= PendingChangesMenuOperations.Undo;

            if (!bAnyDeleted)
                result |= PendingChangesMenuOperations.Delete;

            // changed on disk without a checkout: the checkout keeps the local content
            if (changes.TrueForAll(c => c.IsControlled() &&
                    (c.ChangeTypes & (ChangeTypes.CheckedOut | ChangeTypes.Added)) == 0 &&
                    (c.ChangeTypes & (ChangeTypes.Changed | ChangeTypes.Moved | ChangeTypes.Deleted)) != 0))
                result |= PendingChangesMenuOperations.Checkout;

            if (changes.Count != 1)
                return result;

            ChangeInfo change = changes[0];

            // a private or deleted file may be the other half of a move the search finds
            if (!change.IsControlled() || (change.ChangeTypes & ChangeTypes.Deleted) != 0)
                result |= PendingChangesMenuOperations.SearchForMatches;

            if (info.IsApplicableDiffWorkspaceContent)
                result |= PendingChangesMenuOperations.DiffWorkspaceContent;

            bool bIsControlledFile = change.IsControlled() &&
                (change.ChangeTypes & ChangeTypes.Added) == 0 && !Directory.Exists(change.Path);

            if (bIsControlledFile)
                result |= PendingChangesMenuOperations.Annotate | PendingChangesMenuOperations.History;

            return result;
        }
    }
}
