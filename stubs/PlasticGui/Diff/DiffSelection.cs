// Stand-in for the GUI library's keeping of a diff list's selection: the item to select again
// after the list is computed anew, and the selection of an item's row.
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;

using AppUiFramework.DataGrid;
using Codice.Client.BaseCommands.Differences;
using Codice.CM.Common;

namespace PlasticGui.Diff
{
    public static class CodeReviewDiffSelection
    {
        public static DiffViewEntryDescriptor GetSelectedEntryDescriptor(DiffViewEntry selectedEntry)
        {
            return DiffViewEntryUtils.GetItemDescriptorFromEntry(selectedEntry);
        }

        // The item's difference, or the first one when the item is gone or none was selected.
        public static ClientDiff FindChangeToSelect(List<ClientDiff> diffs, DiffViewEntryDescriptor selectedItem)
        {
            if (diffs == null || diffs.Count == 0)
                return null;

            if (selectedItem == null)
                return diffs[0];

            return diffs.FirstOrDefault(d => selectedItem.Matches(d.Diff.Path)) ?? diffs[0];
        }
    }

    public static class DiffTreeSelection
    {
        // The selected row's node; null when no row is that item's.
        public static IPlasticTreeNode SelectEntry(ListBox tree, DiffViewEntryDescriptor itemToSelect)
        {
            int index = FindClientDiff.IndexByDescriptor(tree, itemToSelect);

            if (index < 0 || !DataGridOperations.SelectRow(tree, index))
                return null;

            return tree.Items[index] as IPlasticTreeNode;
        }
    }
}
