// Stands in for the UI framework's tree grid factory: a bordered grid, and a column whose cells
// are controls built from each row's item.
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Templates;

namespace AppUiFramework.ControlBuilder
{
    public static class TreeDataGrids
    {
        public static TreeDataGrid CreateTreeDataGrid(Thickness borderThickness)
        {
            TreeDataGrid result = new TreeDataGrid();
            result.BorderThickness = borderThickness;
            return result;
        }

        /// <summary>
        /// The cell is built once and reused for whatever row it shows; with bStretch it takes
        /// the whole width.
        /// </summary>
        public static TemplateColumn<T> CreateTemplateColumn<T>(Func<Control> buildCell, bool bStretch)
        {
            return new TemplateColumn<T>(
                string.Empty,
                new FuncDataTemplate<T>((item, scope) => buildCell(), true),
                null,
                bStretch ? new GridLength(1, GridUnitType.Star) : GridLength.Auto);
        }

        // A grid greyed out while it is disabled.
        public static void AddDisabledClass(TreeDataGrid treeDataGrid)
        {
            treeDataGrid.Classes.Add(DISABLED_CLASS);
        }

        public static void RemoveDisabledClass(TreeDataGrid treeDataGrid)
        {
            treeDataGrid.Classes.Remove(DISABLED_CLASS);
        }

        const string DISABLED_CLASS = "disabled";

        public static TemplateColumn<T> CreateTemplateColumn<T>(Func<T, Control> buildCell)
        {
            return new TemplateColumn<T>(
                string.Empty,
                new FuncDataTemplate<T>((item, scope) => buildCell(item)),
                null,
                new GridLength(1, GridUnitType.Star));
        }
    }
}
