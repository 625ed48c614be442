// Stands in for the UI framework's attached options of tree grids: whether the expand arrows show.
using System.Runtime.CompilerServices;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Styling;

namespace AppUiFramework
{
    public static class TreeDataGridProperties
    {
        public static readonly AttachedProperty<bool> AreExpandersVisibleProperty =
            AvaloniaProperty.RegisterAttached<TreeDataGrid, bool>(
                "AreExpandersVisible", typeof(TreeDataGridProperties), true);

        public static bool GetAreExpandersVisible(TreeDataGrid tree)
        {
            return tree.GetValue(AreExpandersVisibleProperty);
        }

        public static void SetAreExpandersVisible(TreeDataGrid tree, bool value)
        {
            tree.SetValue(AreExpandersVisibleProperty, value);

            Style hiddenExpanders;
            if (!mHiddenExpandersStyles.TryGetValue(tree, out hiddenExpanders))
            {
                hiddenExpanders = new Style(x =>
                    x.OfType<TreeDataGridExpanderCell>().Template().OfType<ToggleButton>());
                hiddenExpanders.Setters.Add(new Setter(Visual.IsVisibleProperty, false));
                mHiddenExpandersStyles.Add(tree, hiddenExpanders);
            }

            tree.Styles.Remove(hiddenExpanders);

            if (!value)
                tree.Styles.Add(hiddenExpanders);
        }

        static readonly ConditionalWeakTable<TreeDataGrid, Style> mHiddenExpandersStyles =
            new ConditionalWeakTable<TreeDataGrid, Style>();
    }
}
