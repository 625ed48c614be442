// Stands in for the client library's file conflict: a file both contributors changed, with its three contents.
using StandInServer;

namespace Codice.Client.BaseCommands.Merge
{
    public class FileConflict
    {
        public string Path { get { return mItem.Path; } }
        public string BaseHash { get { return mItem.BaseHash; } }
        public string SourceHash { get { return mItem.SourceHash; } }
        public string DestinationHash { get { return mItem.DestinationHash; } }

        public FileConflict(MergeItem item)
        {
            mItem = item;
        }

        readonly MergeItem mItem;
    }
}
