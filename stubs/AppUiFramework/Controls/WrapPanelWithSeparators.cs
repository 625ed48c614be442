// Stands in for the UI framework's wrapping row whose items are parted by a small dot.
using System.Collections.Specialized;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.Theme;

namespace AppUiFramework.Controls
{
    public class WrapPanelWithSeparators : WrapPanel
    {
        public WrapPanelWithSeparators()
        {
            ItemSpacing = 6;
            Children.CollectionChanged += Children_CollectionChanged;
        }

        // Each item added after another gets a dot before it.
        void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add || e.NewStartingIndex <= 0)
                return;

            Control added = (Control)e.NewItems[0];

            if (added.Tag == SEPARATOR)
                return;

            TextBlock separator = new TextBlock();
            separator.Text = "\u2022";
            separator.Tag = SEPARATOR;
            separator.VerticalAlignment = VerticalAlignment.Center;
            separator.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.FadedText);
            separator.Bind(IsVisibleProperty, added.GetObservable(IsVisibleProperty));

            Children.Insert(e.NewStartingIndex, separator);
        }

        const string SEPARATOR = "separator";
    }
}
