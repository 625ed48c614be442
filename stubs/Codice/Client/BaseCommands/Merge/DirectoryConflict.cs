// Stands in for the client library's directory conflict: an item added by both contributors, or deleted by one and changed by the other.
using StandInServer;

namespace Codice.Client.BaseCommands.Merge
{
    public class DirectoryConflict
    {
        public enum ConflictType
        {
            EvilTwin,
            DeleteChange,
            ChangeDelete
        }

        public ConflictType Type { get; private set; }
        public string Path { get { return mItem.Path; } }

        public DirectoryConflict(MergeItem item)
        {
            mItem = item;
            Type = item.Kind == MergeItemKind.AddedInBoth ? ConflictType.EvilTwin :
                item.Kind == MergeItemKind.DeletedChanged ? ConflictType.DeleteChange :
                ConflictType.ChangeDelete;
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
