/*
 * Column, sorting, cell and search definitions for a tree of DependencyNode items that has a
 * single Path column. The comparer, the cell renderer and the search function all get their text
 * from GetValue, which describes the node's ChangeInfo relative to the workspace path. Sorting,
 * display and search therefore use the same string. The comparer dictionary is keyed by the same
 * localized string used as the column title.
 */
using System.Collections.Generic;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;
using AppUiFramework.DataGrid.CellPanels;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs
{
#nullable disable
    internal static class DependenciesTreeDefinition
    {
        internal const string NAME = "DependenciesTree";

        internal static PlasticTableColumn[] BuildColumns()
        {
            PlasticTableColumn[] columns = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Path),
                    PATH_COLUMN_WIDTH,
                    new PlasticTableColumn.Render[]
                    {
                        PlasticTableColumn.Render.Git
                    }),
            };

            return columns;
        }

        internal static Dictionary<string, IComparer<DependencyNode>> BuildColumnComparers(
            string wkPath)
        {
            return new Dictionary<string, IComparer<DependencyNode>>()
            {
                { PlasticLocalization.GetString(PlasticLocalization.Name.Path),
                    BuildPlasticTableComparer<DependencyNode>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(DependencyNode d)
                        {
                            return GetValue(wkPath, d);
                        })
                }
            };
        }

        internal static System.Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction(
            string wkPath)
        {
            // The column name is ignored because only the Path column exists. Every node passed in
            // must be a DependencyNode, or the cast throws InvalidCastException.
            return delegate (string columnName, IPlasticTreeNode node)
            {
                return new PlasticTableCell(GetValue(wkPath, (DependencyNode)node));
            };
        }

        internal static System.Func<IPlasticTreeNode, string> BuildSearchValueFunction(
            string wkPath)
        {
            return delegate(IPlasticTreeNode node)
            {
                return GetValue(wkPath, (DependencyNode)node);
            };
        }

        /// <summary>
        /// This is the single source of the displayed path text. Any change here also changes sort
        /// order and search matching.
        /// </summary>
        static string GetValue(string wkPath, DependencyNode node)
        {
            return ChangeInfoView.GetPathDescription(wkPath, node.ChangeInfo);
        }

        const int PATH_COLUMN_WIDTH = 700;
    }
}
