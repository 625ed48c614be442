// Stands in for the client library's directory conflict: an item added by both contributors, deleted by one and changed or moved by the other, moved by both, or moved onto another.
using Codice.CM.Common;
using StandInServer;

namespace Codice.Client.BaseCommands.Merge
{
    public class DirectoryConflict
    {
        /// <summary>
        /// The stand-in server moves files only, so no cycle of directory moves comes from its
        /// merges.
        /// </summary>
        public enum ConflictType
        {
            EvilTwin,
            DeleteChange,
            ChangeDelete,
            MovedEvilTwin,
            MoveAdd,
            MoveDelete,
            CycleMove,
            DivergentMove
        }

        public ConflictType Type { get; private set; }
        public string Path { get { return mItem.Path; } }
        public MergeItem Item { get { return mItem; } }

        public ConflictContributorDiff SrcDiff { get; private set; }
        public ConflictContributorDiff DstDiff { get; private set; }

        public DirectoryConflict(MergeItem item)
            : this(item, null, null, null)
        {
        }

        /// <summary>
        /// Each contributor's revision with the ancestor's, when the merge has them.
        /// </summary>
        public DirectoryConflict(MergeItem item, RevisionInfo baseRevision, RevisionInfo srcRevision, RevisionInfo dstRevision)
        {
            mItem = item;
            SrcDiff = new ConflictContributorDiff(item.Path, srcRevision, baseRevision);
            DstDiff = new ConflictContributorDiff(item.DestinationPath ?? item.Path, dstRevision, baseRevision);
            Type = item.Kind == MergeItemKind.AddedInBoth ? ConflictType.EvilTwin :
                item.Kind == MergeItemKind.DeletedChanged ? ConflictType.DeleteChange :
                item.Kind == MergeItemKind.MoveDelete ? ConflictType.MoveDelete :
                item.Kind == MergeItemKind.DivergentMove ? ConflictType.DivergentMove :
                item.Kind == MergeItemKind.MovedEvilTwin ? ConflictType.MovedEvilTwin :
                item.Kind == MergeItemKind.MoveAdd || item.Kind == MergeItemKind.AddMove ? ConflictType.MoveAdd :
                ConflictType.ChangeDelete;
        }

        /// <summary>
        /// Both contributors have the item, so the two can be diffed.
        /// </summary>
        public bool SourceAndDestinationAreSameType()
        {
            return mItem.SourceHash != null && mItem.DestinationHash != null;
        }

        public bool IsResolved()
        {
            return mIsResolved;
        }

        public void SetResolved()
        {
            mIsResolved = true;
        }

        readonly MergeItem mItem;
        bool mIsResolved;
    }
}
