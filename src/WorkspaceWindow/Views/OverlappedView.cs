using Avalonia.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    /// <summary>
    /// A view that shows its own main content or, on top of it, another view opened from it (for
    /// example the changesets of a branch); ShowMainView goes back to its own content.
    /// </summary>
    internal class OverlappedView : UserControl
    {
        internal Control MainView { get; set; }

        internal Control OverlappedContent { get { return mOverlappedContent; } }

        internal void ShowMainView()
        {
            mOverlappedContent = null;
            Content = MainView;
        }

        internal void ShowOverlappedView(Control view)
        {
            mOverlappedContent = view;
            Content = view;
        }

        Control mOverlappedContent;
    }
}
