// Stands in for the UI framework's asking the template cells holding a control to measure again,
// once the control's content changed size.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.VisualTree;

namespace AppUiFramework.Controls
{
    public static class TreeDataGridCellExtensions
    {
        public static void InvalidateParentTreeDataGridTemplaceCellsMeasure(this Control control)
        {
            foreach (Visual ancestor in control.GetVisualAncestors())
            {
                if (ancestor is TreeDataGrid)
                    return;

                if (ancestor is TreeDataGridTemplateCell)
                    ((TreeDataGridTemplateCell)ancestor).InvalidateMeasure();
            }
        }
    }
}
