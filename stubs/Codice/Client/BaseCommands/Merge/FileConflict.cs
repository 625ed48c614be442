// Stands in for the client library's file conflict: a file both contributors changed, with its three contents.
using Codice.CM.Common;
using StandInServer;

namespace Codice.Client.BaseCommands.Merge
{
    public class FileConflict
    {
        public string Path { get { return mItem.Path; } }
        public string BaseHash { get { return mItem.BaseHash; } }
        public string SourceHash { get { return mItem.SourceHash; } }
        public string DestinationHash { get { return mItem.DestinationHash; } }
        public RevisionInfo Base { get { return SrcDiff.Base; } }

        public ConflictContributorDiff SrcDiff { get; private set; }
        public ConflictContributorDiff DstDiff { get; private set; }

        public FileConflict(MergeItem item)
            : this(item, null, null, null)
        {
        }

        /// <summary>
        /// Each contributor's revision with the ancestor's, when the merge has them.
        /// </summary>
        public FileConflict(MergeItem item, RevisionInfo baseRevision, RevisionInfo srcRevision, RevisionInfo dstRevision)
        {
            mItem = item;
            SrcDiff = new ConflictContributorDiff(item.Path, srcRevision, baseRevision);
            DstDiff = new ConflictContributorDiff(item.Path, dstRevision, baseRevision);
        }

        readonly MergeItem mItem;
    }
}
