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
