using Avalonia.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    /// <summary>
    /// A view that shows its own main content or, on top of it, another view opened from it (for
    /// example the changesets of a branch); ShowMainView goes back to its own content. It is a
    /// panel, as the sidebar hosts its views.
    /// </summary>
    internal class OverlappedView : Panel
    {
        internal Control MainView { get; set; }

        internal Control OverlappedContent { get { return mOverlappedContent; } }

        internal void ShowMainView()
        {
            mOverlappedContent = null;
            ShowContent(MainView);
        }

        internal void ShowOverlappedView(Control view)
        {
            mOverlappedContent = view;
            ShowContent(view);
        }

        void ShowContent(Control content)
        {
            Children.Clear();

            if (content != null)
                Children.Add(content);
        }

        Control mOverlappedContent;
    }
}
