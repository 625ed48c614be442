// Stands in for the GUI library's merge calculation over the stand-in server: merging a changeset into a workspace's loaded changeset.
using Codice.Client.BaseCommands.Merge;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeCalculation
    {
        public long SourceChangesetId { get; private set; }
        public long DestinationChangesetId { get; private set; }
        public long AncestorChangesetId { get; private set; }
        public MergeChangesTree Tree { get; private set; }

        /// <summary>
        /// Nothing to merge: the source is already in the destination's history.
        /// </summary>
        public bool IsAlreadyMerged { get { return AncestorChangesetId == SourceChangesetId; } }

        /// <summary>
        /// The ancestor is the common one, unless the parameters ask for one by hand.
        /// </summary>
        public static MergeCalculation FromChangeset(
            WorkspaceInfo wkInfo, long sourceChangesetId, MergeDialogParameters parameters)
        {
            RepositorySpec repSpec = Workspaces.GetRepositorySpec(wkInfo);
            RepositoryData data = Store.Load(repSpec);
            long destinationId = Workspaces.GetMetadata(wkInfo).ChangesetId;

            long ancestorId = parameters != null && parameters.Strategy == MergeStrategy.UBaseMerge &&
                parameters.AncestorSpec != null ?
                    parameters.AncestorSpec.csNumber :
                    Merges.FindCommonAncestor(data, sourceChangesetId, destinationId);

            MergeCalculation result = new MergeCalculation();
            result.SourceChangesetId = sourceChangesetId;
            result.DestinationChangesetId = destinationId;
            result.AncestorChangesetId = ancestorId;
            result.Tree = new MergeChangesTree(Merges.Calculate(
                Merges.GetTree(data, ancestorId),
                Merges.GetTree(data, sourceChangesetId),
                Merges.GetTree(data, destinationId)));
            return result;
        }
    }
}
