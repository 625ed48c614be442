using Avalonia.Controls;
using Avalonia.Layout;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo
{
    /// <summary>
    /// A titled section of a details pane that the user can fold; sections start open.
    /// </summary>
    internal static class DetailsSectionExpander
    {
        internal static Expander Build(string title, Control content)
        {
            Expander result = new Expander();
            result.Header = title;
            result.Content = content;
            result.IsExpanded = true;
            result.HorizontalAlignment = HorizontalAlignment.Stretch;
            return result;
        }

        internal static void SetHeaderText(Expander expander, string title)
        {
            expander.Header = title;
        }
    }
}
