using Avalonia.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    /// <summary>
    /// A view that shows its own main content or, on top of it, another view opened from it (for
    /// example the changesets of a branch); ShowMainView goes back to its own content. It is a
    /// panel, so a view opened over another can be handed back to its owner as one.
    /// </summary>
    internal class OverlappedView : Panel
    {
        internal Control MainView { get; set; }

        internal Control OverlappedContent { get { return mOverlappedContent; } }

        // what the view shows now: the view opened over it, or its own content
        internal Control GetContent()
        {
            return mOverlappedContent ?? MainView;
        }

        internal void ShowMainView()
        {
            mOverlappedContent = null;
            ReplaceChild(MainView);
        }

        internal void ShowOverlappedView(Control view)
        {
            mOverlappedContent = view;
            ReplaceChild(view);
        }

        void ReplaceChild(Control child)
        {
            Children.Clear();

            if (child != null)
                Children.Add(child);
        }

        Control mOverlappedContent;
    }
}
