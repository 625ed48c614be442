/*
 * Supplies the parts of a branch table: one name column, a comparer keyed by that column's
 * localized title, a cell renderer and a search value. All of them read only the branch name.
 * Sorting finds its comparer by header text, and both the header and the dictionary key come from
 * the same localized string, so they always match.
 */
using System;
using System.Collections.Generic;

using AppUiFramework.DataGrid.CellPanels;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Security;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal static class BranchGroupTableDefinition
    {
        internal const string NAME = "BranchGroupTable";

        internal static PlasticTableColumn[] BuildColumns()
        {
            return new PlasticTableColumn[]
            {
                new(PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn),
                    int.MaxValue,
                    PlasticTableColumn.Render.Text)
            };
        }

        internal static Dictionary<string, IComparer<BranchInfo>> BuildColumnComparers()
        {
            Dictionary<string, IComparer<BranchInfo>> result = new()
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.NameColumn),
                    BuildPlasticTableComparer<BranchInfo>.Build(
                    PlasticTableColumn.Type.Name, s => s.Name)
                }
            };

            return result;
        }

        internal static Func<string, BranchInfo, PlasticTableCell> BuildCellRenderFunction()
        {
            // The column name is ignored because there is only one column, so every cell shows the
            // branch name.
            return (columnName, branch) =>
            {
                return new(branch.Name);
            };
        }

        internal static Func<BranchInfo, string> BuildSearchValueFunction()
        {
            return branch =>
            {
                return branch.Name;
            };
        }
    }
}
