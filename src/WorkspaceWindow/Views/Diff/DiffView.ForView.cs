/*
 * Adds a header with a title and a close button to a DiffView made to sit inside another view. The
 * header goes into a new top row above the list, splitter and text panel, and OnDataUpdated keeps
 * its title in step with later parameter updates.
 */
using Avalonia.Controls;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// A diff shown in place of a view's content (a shelve's, in the pending changes view), under
    /// a header with its title and a button that closes it.
    /// </summary>
    internal partial class DiffView
    {
        internal DetailsViewHeader Header { get { return mHeader; } }

        internal static DiffView CreateForView(
            DiffWindowParameters parameters,
            IWorkspaceWindow workspaceWindow,
            NotifyStatusBar notifyStatusBar,
            Window window,
            ShelvesView.IDiffViewContainer diffViewContainer,
            ShelvesView shelvesView)
        {
            DiffView result = new DiffView(parameters);
            result.AddHeader(parameters.Title, () => diffViewContainer.CloseDiffView(true));
            return result;
        }

        void AddHeader(string title, System.Action onCloseAction)
        {
            mHeader = DetailsViewHeader.CreateForSideView(title, onCloseAction, null, null, true);

            // Existing children move to row 1 before the header is added, so the header alone
            // keeps the default row 0.
            foreach (Control child in Children)
                Grid.SetRow(child, 1);

            RowDefinitions = new RowDefinitions("Auto,*");
            // Spans the three columns: list, splitter and text panel.
            Grid.SetColumnSpan(mHeader, 3);
            Children.Add(mHeader);
        }

        partial void OnDataUpdated(DiffWindowParameters parameters)
        {
            // The constructor calls UpdateData before AddHeader runs, so the first call finds no
            // header.
            if (mHeader != null)
                mHeader.TitleTextBlock.Text = parameters.Title;
        }

        DetailsViewHeader mHeader;
    }
}
