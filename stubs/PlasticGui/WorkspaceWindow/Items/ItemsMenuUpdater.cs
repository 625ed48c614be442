// Stands in for the GUI library's workspace explorer menu: what its items do, what the selected
// items are, and which menu items that selection allows.
using System;
using System.Collections.Generic;

using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Items
{
    public interface IItemsViewMenuOperations
    {
        SelectedPathsGroupInfo GetSelectedPathsGroupInfo();
        void DiffWithPrevious();
        void Add();
        void AddRecursive();
        void Checkin();
        void Checkout();
        void LockAndCheckout();
        void UndoCheckout();
        void ChangeRevisionTypeToBin();
        void ChangeRevisionTypeToText();
        void CopyFilePath(bool relativePath);
        void CopyLink(CopyLinkMode mode);
        void Cut();
        void Paste();
        void Rename();
        void Delete();
        void NewFile();
        void NewDirectory();
        void CreateXlink();
        void EditXlink();
        void ShowHistory();
        void ShowAnnotate();
        void ViewPathPermissions();
    }

    [Flags]
    public enum ItemMenuOperations
    {
        None = 0,
        DiffWithPrevious = 1 << 0,
        Add = 1 << 1,
        AddRecursive = 1 << 2,
        AddPrivate = 1 << 3,
        AddPrivateDirectory = 1 << 4,
        Checkin = 1 << 5,
        Checkout = 1 << 6,
        LockAndCheckout = 1 << 7,
        UndoCheckout = 1 << 8,
        ChangeRevisionTypeToBin = 1 << 9,
        ChangeRevisionTypeToText = 1 << 10,
        CopyFilePath = 1 << 11,
        CopyLink = 1 << 12,
        Cut = 1 << 13,
        Paste = 1 << 14,
        Rename = 1 << 15,
        Delete = 1 << 16,
        NewFile = 1 << 17,
        NewDirectory = 1 << 18,
        CreateExternalReference = 1 << 19,
        EditExternalReferences = 1 << 20,
        History = 1 << 21,
        Annotate = 1 << 22,
        PermissionsManagement = 1 << 23
    }

    public class SelectedPathsGroupInfo
    {
        public int SelectedCount { get; private set; }
        public bool FirstIsDirectory { get; private set; }
        public bool IsRootSelected { get; private set; }
        public int DirectoriesCount { get; private set; }
        public int ControlledCount { get; private set; }
        public int PrivateCount { get; private set; }
        public int PrivateDirectoriesCount { get; private set; }
        public int ChangedCount { get; private set; }
        public int CheckedOutCount { get; private set; }
        public int XlinksCount { get; private set; }

        internal void Add(
            string relativePath, bool bIsDirectory, bool bIsControlled,
            WorkspaceChangeType changeType, bool bIsRoot, bool bIsXlink)
        {
            if (bIsXlink)
                XlinksCount++;

            if (SelectedCount == 0)
                FirstIsDirectory = bIsDirectory;

            SelectedCount++;
            IsRootSelected |= bIsRoot;

            if (bIsDirectory)
                DirectoriesCount++;

            bool bIsPrivate = !bIsControlled &&
                (changeType & (WorkspaceChangeType.Added | WorkspaceChangeType.Moved)) == 0;

            if (bIsPrivate)
            {
                PrivateCount++;
                if (bIsDirectory)
                    PrivateDirectoriesCount++;
            }
            else
            {
                ControlledCount++;
            }

            if (!bIsPrivate && changeType != WorkspaceChangeType.None)
                ChangedCount++;

            if ((changeType & WorkspaceChangeType.CheckedOut) != 0)
                CheckedOutCount++;
        }
    }

    // what a diff with the previous revision of a workspace file needs
    public class DiffInfo
    {
        public WorkspaceInfo WkInfo { get; set; }
        public RepositorySpec RepSpec { get; set; }
        public string Name { get; set; }
        public string CmPath { get; set; }
        public long ChangesetId { get; set; }
    }

    public static class ItemsMenuUpdater
    {
        public static ItemMenuOperations GetAvailableMenuOperations(SelectedPathsGroupInfo info)
        {
            if (info.SelectedCount == 0)
                return ItemMenuOperations.None;

            ItemMenuOperations result = ItemMenuOperations.CopyFilePath;
            bool bSingle = info.SelectedCount == 1;
            bool bAllControlled = info.PrivateCount == 0;
            bool bNoDirectories = info.DirectoriesCount == 0;

            if (info.PrivateCount > 0)
                result |= ItemMenuOperations.Add;

            if (info.PrivateDirectoriesCount > 0)
                result |= ItemMenuOperations.AddRecursive;

            if (info.ChangedCount > 0 || info.PrivateCount > 0)
                result |= ItemMenuOperations.Checkin;

            if (bAllControlled && info.CheckedOutCount == 0 && !info.IsRootSelected)
                result |= ItemMenuOperations.Checkout;

            if (bSingle && bAllControlled && bNoDirectories && info.CheckedOutCount == 0)
                result |= ItemMenuOperations.LockAndCheckout;

            if (info.ChangedCount > 0)
                result |= ItemMenuOperations.UndoCheckout;

            if (bAllControlled && bNoDirectories)
                result |= ItemMenuOperations.ChangeRevisionTypeToBin |
                    ItemMenuOperations.ChangeRevisionTypeToText;

            if (bAllControlled)
                result |= ItemMenuOperations.CopyLink;

            if (!info.IsRootSelected)
                result |= ItemMenuOperations.Cut | ItemMenuOperations.Delete;

            if (bSingle && info.FirstIsDirectory)
                result |= ItemMenuOperations.Paste | ItemMenuOperations.NewFile |
                    ItemMenuOperations.NewDirectory | ItemMenuOperations.AddPrivate |
                    ItemMenuOperations.AddPrivateDirectory;

            if (bSingle && !info.IsRootSelected)
                result |= ItemMenuOperations.Rename;

            if (!bSingle || !bAllControlled)
                return result;

            result |= ItemMenuOperations.History | ItemMenuOperations.PermissionsManagement;

            if (info.XlinksCount > 0)
                result |= ItemMenuOperations.EditExternalReferences;
            else if (info.FirstIsDirectory)
                result |= ItemMenuOperations.CreateExternalReference;
            else
                result |= ItemMenuOperations.DiffWithPrevious | ItemMenuOperations.Annotate;

            return result;
        }
    }

    public static partial class FilterMenuUpdater
    {
        // Private items can be ignored; controlled ones hidden from the changes or cloaked.
        public static FilterMenuActions GetMenuActions(SelectedPathsGroupInfo info)
        {
            if (info.SelectedCount == 0 || info.IsRootSelected)
                return FilterMenuActions.None;

            FilterMenuActions result = FilterMenuActions.None;

            if (info.PrivateCount > 0)
                result |= FilterMenuActions.Ignore;

            if (info.ControlledCount > 0)
                result |= FilterMenuActions.HideChanges | FilterMenuActions.Cloak;

            return result;
        }

        public static FilterMenuActions GetMenuActions(PendingChanges.SelectedChangesGroupInfo info)
        {
            FilterMenuActions result = FilterMenuActions.None;

            foreach (Codice.Client.Commands.ChangeInfo change in info.SelectedChanges)
            {
                result |= change.IsControlled() ?
                    FilterMenuActions.HideChanges | FilterMenuActions.Cloak :
                    FilterMenuActions.Ignore;
            }

            return result;
        }
    }
}
