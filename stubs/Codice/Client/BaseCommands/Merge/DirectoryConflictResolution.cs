// Stands in for the client library's directory conflict resolution: the actions each kind of conflict offers, its title and each contributor's operation as shown to the user.
using System.IO;

using Codice.CM.Common.Mount;
using PlasticGui;
using StandInServer;

namespace Codice.Client.BaseCommands.Merge
{
    public enum DirectoryConflictResolveActions
    {
        Skip,
        KeepSource,
        KeepDestination,
        Rename
    }

    public class DirectoryConflictAction
    {
        public DirectoryConflictResolveActions ActionKind { get; private set; }
        public string ActionText { get; private set; }

        public DirectoryConflictAction(DirectoryConflictResolveActions actionKind, string actionText)
        {
            ActionKind = actionKind;
            ActionText = actionText;
        }
    }

    public class DirectoryConflictUserInfo
    {
        public string ConflictTitle { get; set; }
        public string ConflictExplanation { get; set; }
        public string SourceOperation { get; set; }
        public string DestinationOperation { get; set; }
    }

    public static class DirectoryConflictResolutionInfo
    {
        /// <summary>
        /// An item added or moved to the same name on both sides can be renamed on the
        /// destination to keep both; the other kinds keep one contributor's operation. The first action is the proposed one.
        /// </summary>
        public static void FromDirectoryConflict(
            MountPointWithPath mount,
            DirectoryConflict conflict,
            bool isCherrypickMerge,
            out DirectoryConflictUserInfo conflictUserInfo,
            out DirectoryConflictAction[] conflictActions)
        {
            string path = GetPath(mount, conflict.Path);

            conflictUserInfo = new DirectoryConflictUserInfo();
            DirectoryConflictAction keepSource = new DirectoryConflictAction(
                DirectoryConflictResolveActions.KeepSource,
                PlasticLocalization.GetString(PlasticLocalization.Name.DirectoryConflictKeepSourceAction));
            DirectoryConflictAction keepDestination = new DirectoryConflictAction(
                DirectoryConflictResolveActions.KeepDestination,
                PlasticLocalization.GetString(PlasticLocalization.Name.DirectoryConflictKeepDestinationAction));
            DirectoryConflictAction[] renameOrKeep = new DirectoryConflictAction[] {
                new DirectoryConflictAction(
                    DirectoryConflictResolveActions.Rename,
                    PlasticLocalization.GetString(PlasticLocalization.Name.DirectoryConflictRenameAction)),
                keepSource,
                keepDestination };

            switch (conflict.Type)
            {
                case DirectoryConflict.ConflictType.EvilTwin:
                    conflictUserInfo.ConflictTitle = PlasticLocalization.GetString(
                        PlasticLocalization.Name.EvilTwinConflictTitle);
                    conflictUserInfo.ConflictExplanation = PlasticLocalization.GetString(
                        PlasticLocalization.Name.EvilTwinConflictExplanation);
                    conflictUserInfo.SourceOperation = GetOperation(
                        PlasticLocalization.Name.DirectoryConflictAddedOperation, path);
                    conflictUserInfo.DestinationOperation = conflictUserInfo.SourceOperation;
                    conflictActions = renameOrKeep;
                    return;
                case DirectoryConflict.ConflictType.MovedEvilTwin:
                case DirectoryConflict.ConflictType.MoveAdd:
                    bool bIsMovedEvilTwin = conflict.Type == DirectoryConflict.ConflictType.MovedEvilTwin;
                    conflictUserInfo.ConflictTitle = PlasticLocalization.GetString(bIsMovedEvilTwin ?
                        PlasticLocalization.Name.MovedEvilTwinConflictTitle : PlasticLocalization.Name.MoveAddConflictTitle);
                    conflictUserInfo.ConflictExplanation = PlasticLocalization.GetString(bIsMovedEvilTwin ?
                        PlasticLocalization.Name.MovedEvilTwinConflictExplanation : PlasticLocalization.Name.MoveAddConflictExplanation);
                    conflictUserInfo.SourceOperation = GetOperation(
                        bIsMovedEvilTwin || conflict.Item.Kind == MergeItemKind.MoveAdd ?
                            PlasticLocalization.Name.DirectoryConflictMovedHereOperation :
                            PlasticLocalization.Name.DirectoryConflictAddedOperation, path);
                    conflictUserInfo.DestinationOperation = GetOperation(
                        bIsMovedEvilTwin || conflict.Item.Kind == MergeItemKind.AddMove ?
                            PlasticLocalization.Name.DirectoryConflictMovedHereOperation :
                            PlasticLocalization.Name.DirectoryConflictAddedOperation, path);
                    conflictActions = renameOrKeep;
                    return;
                case DirectoryConflict.ConflictType.MoveDelete:
                case DirectoryConflict.ConflictType.DivergentMove:
                    bool bIsMoveDelete = conflict.Type == DirectoryConflict.ConflictType.MoveDelete;
                    string basePath = GetPath(mount, conflict.Item.BasePath);
                    conflictUserInfo.ConflictTitle = PlasticLocalization.GetString(bIsMoveDelete ?
                        PlasticLocalization.Name.MoveDeleteConflictTitle : PlasticLocalization.Name.DivergentMoveConflictTitle);
                    conflictUserInfo.ConflictExplanation = PlasticLocalization.GetString(bIsMoveDelete ?
                        PlasticLocalization.Name.MoveDeleteConflictExplanation : PlasticLocalization.Name.DivergentMoveConflictExplanation);
                    conflictUserInfo.SourceOperation = conflict.Item.SourceHash == null ?
                        GetOperation(PlasticLocalization.Name.DirectoryConflictDeletedOperation, basePath) :
                        PlasticLocalization.GetString(PlasticLocalization.Name.DirectoryConflictMovedOperation, basePath, path);
                    conflictUserInfo.DestinationOperation = conflict.Item.DestinationHash == null ?
                        GetOperation(PlasticLocalization.Name.DirectoryConflictDeletedOperation, basePath) :
                        PlasticLocalization.GetString(PlasticLocalization.Name.DirectoryConflictMovedOperation,
                            basePath, GetPath(mount, conflict.DstDiff.Path));
                    conflictActions = new DirectoryConflictAction[] { keepSource, keepDestination };
                    return;
                case DirectoryConflict.ConflictType.DeleteChange:
                    conflictUserInfo.ConflictTitle = PlasticLocalization.GetString(
                        PlasticLocalization.Name.DeleteChangeConflictTitle);
                    conflictUserInfo.ConflictExplanation = PlasticLocalization.GetString(
                        PlasticLocalization.Name.DeleteChangeConflictExplanation);
                    conflictUserInfo.SourceOperation = GetOperation(
                        PlasticLocalization.Name.DirectoryConflictDeletedOperation, path);
                    conflictUserInfo.DestinationOperation = GetOperation(
                        PlasticLocalization.Name.DirectoryConflictChangedOperation, path);
                    conflictActions = new DirectoryConflictAction[] { keepDestination, keepSource };
                    return;
                default:
                    conflictUserInfo.ConflictTitle = PlasticLocalization.GetString(
                        PlasticLocalization.Name.ChangeDeleteConflictTitle);
                    conflictUserInfo.ConflictExplanation = PlasticLocalization.GetString(
                        PlasticLocalization.Name.ChangeDeleteConflictExplanation);
                    conflictUserInfo.SourceOperation = GetOperation(
                        PlasticLocalization.Name.DirectoryConflictChangedOperation, path);
                    conflictUserInfo.DestinationOperation = GetOperation(
                        PlasticLocalization.Name.DirectoryConflictDeletedOperation, path);
                    conflictActions = new DirectoryConflictAction[] { keepSource, keepDestination };
                    return;
            }
        }

        public static string GetOldItemName(DirectoryConflict conflict)
        {
            return Path.GetFileName(conflict.Path);
        }

        /// <summary>
        /// The name with the suffix before its extension: a.txt with "dst" gives a-dst.txt.
        /// </summary>
        public static string GetProposeNewItemName(DirectoryConflict conflict, string suffix)
        {
            string name = GetOldItemName(conflict);
            return Path.GetFileNameWithoutExtension(name) + "-" + suffix + Path.GetExtension(name);
        }

        static string GetPath(MountPointWithPath mount, string path)
        {
            return mount == null ? path : mount.GetFullCmPath(path);
        }

        static string GetOperation(PlasticLocalization.Name name, string path)
        {
            return PlasticLocalization.GetString(name, path);
        }
    }
}
