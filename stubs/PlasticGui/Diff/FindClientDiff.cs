// Stand-in for the GUI library's search of a diff tree's rows: by item or by the newer side's
// revision; rows that aren't differences (categories) are skipped.
using System.Linq;

using Avalonia.Controls;

using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticGui.Diff
{
    public static class FindClientDiff
    {
        public static object ByDescriptor(ListBox tree, DiffViewEntryDescriptor descriptor)
        {
            int index = IndexByDescriptor(tree, descriptor);
            return index < 0 ? null : GetDiff(tree, index);
        }

        // -1 when no row is that item's
        public static int IndexByDescriptor(ListBox tree, DiffViewEntryDescriptor descriptor)
        {
            if (descriptor == null)
                return -1;

            for (int i = 0; i < tree.ItemCount; i++)
            {
                ClientDiffInfo diff = GetDiff(tree, i);

                if (diff != null && descriptor.Matches(diff.DiffWithMount.Difference.Path))
                    return i;
            }

            return -1;
        }

        public static object ByRevision(ListBox tree, RepId repId, long revisionId)
        {
            for (int i = 0; i < tree.ItemCount; i++)
            {
                ClientDiffInfo diff = GetDiff(tree, i);

                if (diff == null || diff.DiffWithMount.Difference.DestinationHash == null)
                    continue;

                RevisionInfo revision = StandInServer.Revisions.Get(
                    StandInServer.Store.Load(diff.DiffWithMount.Mount.RepSpec),
                    diff.DiffWithMount.Difference.DestinationChangesetId,
                    diff.DiffWithMount.Difference.Path);

                if (revision != null && revision.Id == revisionId)
                    return diff;
            }

            return null;
        }

        static ClientDiffInfo GetDiff(ListBox tree, int index)
        {
            return tree.Items[index] as ClientDiffInfo;
        }
    }
}
