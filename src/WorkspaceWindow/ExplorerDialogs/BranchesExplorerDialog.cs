/*
 * Shows a modal branch picker and returns the chosen branches, or null when the user does not
 * confirm with Ok. A static entry point builds the dialog, waits for it to close, reads the tree
 * selection and then disposes the dialog. The constructor connects a FillBranchesView to the tree
 * and loads the branches at once. The same loader runs again on Refresh and on each view-mode
 * switch, reading the filter and query back through the interfaces the dialog implements. The Ok
 * button follows the selection, and a double tap accepts only while Ok is enabled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Codice.CM.Common;
using Codice.Client.Common.Threading;
using AppUiFramework;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;

namespace PlasticAvalonia.WorkspaceWindow.ExplorerDialogs
{
    /// <summary>
    /// Acts as its own filter, query and view-mode source: the loader and the view-mode panel are
    /// given this instance and call back into the explicit interface implementations below.
    /// </summary>
    internal class BranchesExplorerDialog : PlasticDialog,
        IGetFilter, IGetQueryText, BranchesViewModePanel.ISwitchViewMode, IDisposable
    {
        /// <summary>
        /// Read-only accessors let outside code reach the grid and buttons without touching the
        /// private fields.
        /// </summary>
        internal TreeDataGrid Table { get { return mBranchesTree.Tree; } }
        internal Button RefreshButton { get { return mRefreshButton; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        readonly IProgressControls mProgressControls;
        readonly PlasticTree<BranchTreeNode> mBranchesTree;
        readonly BranchesViewModePanel mViewModePanel;
        readonly FilterEntry mFilterEntry;
        readonly Button mRefreshButton;
        readonly Button mOkButton;
        readonly Button mCancelButton;
        /// <summary>
        /// Loads branches into mBranchesTree. It is created before BuildComponents because the cell
        /// renderer needs its GetWorkingBranch.
        /// </summary>
        readonly FillBranchesView mFillBranchesView;
        /// <summary>
        /// Query text that stays fixed for the dialog's lifetime; every IGetQueryText.Get call
        /// returns it unchanged.
        /// </summary>
        readonly string mQuery;

        const int DIALOG_WIDTH = 800;
        const int BRANCHES_TREE_HEIGHT = 300;

        /// <summary>
        /// Every event handler the dialog attaches goes through this catcher. Dispose removes each
        /// one through the same catcher, so any new handler needs a matching Unset call there.
        /// </summary>
        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher = 
            new AppUiFramework.Exceptions.EventExceptionsCatcher();

        /// <summary>
        /// Single-selection entry point with no workspace: returns the one chosen branch, or null
        /// when the dialog is cancelled or throws.
        /// </summary>
        internal static async Task<BranchInfo> AskForBranchAsync(
            Window window,
            string query,
            GuiHelpEvents guiHelpEvents)
        {
            List<BranchInfo> branches = await RunDialogAsync(
                window,
                null,
                query,
                false,
                guiHelpEvents);

            // On Ok the list is expected to hold one branch, because Ok is enabled only while a
            // row is selected and this path builds the tree in single-selection mode.
            return branches == null ? null : branches[0];
        }

        /// <summary>
        /// Blocking, multi-selection variant tied to a workspace. It returns every selected branch,
        /// or null when the user does not confirm. Unlike the async path it has no catch, so
        /// exceptions reach the caller.
        /// </summary>
        internal static List<BranchInfo> AskForBranchesInWorkspace(
            Window window,
            WorkspaceInfo wkInfo,
            string query,
            GuiHelpEvents guiHelpEvents)
        {
            return RunDialog(
                window,
                wkInfo,
                query,
                true,
                guiHelpEvents);
        }

        static async Task<List<BranchInfo>> RunDialogAsync(
            Window window,
            WorkspaceInfo wkInfo,
            string query,
            bool allowsMultipleSelection,
            GuiHelpEvents guiHelpEvents)
        {
            try
            {
                // The using block disposes the dialog only after the selection has been read;
                // disposing detaches its handlers and disposes its child controls.
                using (BranchesExplorerDialog dialog =
                    new BranchesExplorerDialog(wkInfo, query, allowsMultipleSelection, guiHelpEvents))
                {
                    DialogResult dialogResult =
                        await dialog.ShowDialog<AppUiFramework.DialogResult>(window);

                    if (dialogResult != DialogResult.Ok)
                        return null;

                    // Casts each selected row back to BranchTreeNode, the tree's generic row type.
                    return dialog.mBranchesTree.GetAllSelection().
                        ConvertAll(b => ((BranchTreeNode)b).BranchInfo);
                }
            }
            catch (Exception ex)
            {
                // Errors are reported and turned into a null result, which callers cannot tell
                // apart from a cancel.
                ExceptionsHandler.HandleException(ex);
                return null;
            }
        }

        static List<BranchInfo> RunDialog(
            Window window,
            WorkspaceInfo wkInfo,
            string query,
            bool allowsMultipleSelection,
            GuiHelpEvents guiHelpEvents)
        {
            using (BranchesExplorerDialog dialog =
                new BranchesExplorerDialog(wkInfo, query, allowsMultipleSelection, guiHelpEvents))
            {
                // ShowDialogSync blocks until the dialog closes, so the selection is read only
                // after the user has finished.
                DialogResult dialogResult =
                    dialog.ShowDialogSync<AppUiFramework.DialogResult>(window);

                if (dialogResult != DialogResult.Ok)
                    return null;

                return dialog.mBranchesTree.GetAllSelection().
                    ConvertAll(b => ((BranchTreeNode)b).BranchInfo);
            }
        }

        BranchesExplorerDialog(
            WorkspaceInfo wkInfo,
            string query,
            bool allowsMultipleSelection,
            GuiHelpEvents guiHelpEvents)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.BranchSelection);
            Width = DIALOG_WIDTH;

            mQuery = query;

            // The dialog itself is passed twice here; it supplies the IGetFilter and IGetQueryText
            // implementations below.
            mFillBranchesView = new FillBranchesView(
                wkInfo,
                GuiHelp.ForPlastic(),
                guiHelpEvents,
                null,
                this,
                this,
                null);

            // The out arguments write straight into the readonly fields. As a result,
            // mViewModePanel is already set by the time the tree's render lambdas read it.
            BuildComponents(
                allowsMultipleSelection,
                mFillBranchesView,
                out mBranchesTree,
                out mViewModePanel,
                out mFilterEntry,
                out mRefreshButton,
                out mOkButton,
                out mCancelButton,
                out mProgressControls);

            // Loads the branches as soon as the dialog is built. This call must follow
            // BuildComponents because it uses the tree, the progress controls and the view-mode
            // panel.
            Refresh();
        }

        /// <summary>
        /// Removes the handlers that BuildComponents and CreateButtonsArea attached, then disposes
        /// the filter entry, the tree and the view-mode panel.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);

            mEventExceptionsCatcher.UnsetDoubleTappedEvent(
                mBranchesTree.Tree, BranchesTree_DoubleTapped);

            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mBranchesTree.Tree.RowSelection,
                Selection_SelectionChanged);

            mFilterEntry.Dispose();
            mBranchesTree.Dispose();
            mViewModePanel.Dispose();
        }

        Filter IGetFilter.Get()
        {
            return mFilterEntry.GetFilter();
        }

        void IGetFilter.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        string IGetQueryText.Get()
        {
            return mQuery;
        }

        /// <summary>
        /// Refills the tree in the new mode and passes the current selection along. It then lets
        /// the panel update itself against the tree.
        /// </summary>
        void BranchesViewModePanel.ISwitchViewMode.To(
            FillBranchesView.ViewMode mode)
        {
            mFillBranchesView.SwitchViewMode(
                mBranchesTree, mode, mBranchesTree.GetAllSelection());

            mViewModePanel.OnViewModeChanged(mBranchesTree.Tree);
        }

        void RefreshButton_Click(object sender, EventArgs args)
        {
            Refresh();
        }

        void BranchesTree_DoubleTapped(object sender, RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mBranchesTree.Tree, OnBranchesTreeDoubleTapped, args);
        }

        void Selection_SelectionChanged(object sender, EventArgs e)
        {
            // Keeps Ok enabled only while at least one row is selected; the double-tap guard and
            // AskForBranchAsync both depend on this rule.
            mOkButton.IsEnabled = mBranchesTree.HasSelectedRows();
        }

        void OkButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs args)
        {
            Close(DialogResult.Cancel);
        }

        void OnBranchesTreeDoubleTapped()
        {
            // A double tap accepts the dialog just like Ok, but only when a row is selected;
            // otherwise the tap is ignored.
            if (!mOkButton.IsEnabled)
                return;

            ((IPlasticDialogCloser)this).CloseDialog();
        }

        void Refresh()
        {
            // Fills the tree in whatever view mode the panel currently shows; every other option
            // is left null or false.
            mFillBranchesView.FillView(
                mBranchesTree,
                mProgressControls,
                null,
                null,
                null,
                null,
                mViewModePanel.ViewMode,
                false,
                null,
                null,
                null);
        }

        void BuildComponents(
            bool allowsMultipleSelection,
            FillBranchesView fillBranchesView,
            out PlasticTree<BranchTreeNode> branchesTree,
            out BranchesViewModePanel viewModePanel,
            out FilterEntry filterEntry,
            out Button refreshButton,
            out Button okButton,
            out Button cancelButton,
            out IProgressControls progressControls)
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.BranchSelection));
            SetExplanation(PlasticLocalization.GetString(PlasticLocalization.Name.BranchSelectionExplanation));

            // The render and search lambdas read mViewModePanel when they are called, not now,
            // because the panel is created later in CreateButtonsArea. The selection type comes
            // from the caller: multiple for the workspace variant, single for AskForBranchAsync.
            branchesTree = new PlasticTree<BranchTreeNode>(
                BranchesViewTreeDefinition.BuildColumns(false),
                BranchesViewTreeDefinition.BuildCellRenderFunction(
                    fillBranchesView.GetWorkingBranch,
                    () => mViewModePanel.ViewMode,
                    () => false,
                    null),
                BranchesViewTreeDefinition.BuildSearchValueFunction(
                    () => mViewModePanel.ViewMode),
                null,
                null,
                null,
                new BranchesViewTreeDefinition.EqualityComparer(),
                BranchesViewTreeDefinition.BuildColumnComparers(),
                allowsMultipleSelection ? SelectionType.Multiple : SelectionType.Single,
                PlasticLocalization.GetString(PlasticLocalization.Name.ExportEmptyTable),
                true,
                "BranchesTable",
                new Thickness(0),
                null,
                null);

            // Gives the grid a fixed height of 300 units regardless of how many rows it has. The
            // expanders are hidden so the rows show as a flat list.
            branchesTree.Tree.Height = BRANCHES_TREE_HEIGHT;
            TreeDataGridProperties.SetAreExpandersVisible(branchesTree.Tree, false);

            mEventExceptionsCatcher.SetDoubleTappedEvent(
                branchesTree.Tree, BranchesTree_DoubleTapped);

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                branchesTree.Tree.RowSelection,
                Selection_SelectionChanged);

            // Places the toolbar row above the tree. CreateButtonsArea also creates the view-mode
            // panel, the filter entry and the refresh button through its out parameters.
            AddComponents(CreateButtonsArea(branchesTree, out viewModePanel, out filterEntry, out refreshButton),
                branchesTree.Tree);

            // The validation area sits at the left of the button row and provides the progress bar
            // and label that progressControls uses.
            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            okButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.OkButton));
            // Starts disabled because no row is selected yet; Selection_SelectionChanged enables
            // it.
            okButton.IsEnabled = false;
            // IsDefault binds Enter to Ok, and IsCancel below binds Escape to Cancel.
            okButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(okButton, OkButton_Click);

            cancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            cancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(cancelButton, CancelButton_Click);

            AddButtons(
                okButton,
                cancelButton);

            // Built last because it needs refreshButton, which CreateButtonsArea has already
            // assigned, along with the tree.
            progressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                refreshButton, branchesTree.Tree);
        }

        Panel CreateButtonsArea(
            PlasticTree<BranchTreeNode> branchesTree,
            out BranchesViewModePanel viewModePanel,
            out FilterEntry filterEntry,
            out Button refreshButton)
        {
            Grid result = new Grid();

            // Passing this means the dialog receives the panel's view-mode switches through
            // ISwitchViewMode.To.
            viewModePanel = new BranchesViewModePanel(this);
            viewModePanel.HorizontalAlignment = HorizontalAlignment.Center;
            // Syncs the panel with the tree once at creation; To repeats this after each switch.
            viewModePanel.OnViewModeChanged(branchesTree.Tree);

            // The filter entry is bound to the tree and to this dialog as its filter source.
            filterEntry = new FilterEntry(branchesTree, this);

            refreshButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ButtonRefresh),
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshButton),
                18);
            mEventExceptionsCatcher.SetClickEvent(refreshButton, RefreshButton_Click);

            // Sets up three columns: the refresh button and the filter keep their natural widths
            // at the edges, and the centred view-mode panel takes the remaining space.
            result.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));
            result.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            result.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Auto));

            Grid.SetColumn(refreshButton, 0);
            Grid.SetColumn(viewModePanel, 1);
            Grid.SetColumn(filterEntry, 2);

            result.Children.Add(refreshButton);
            result.Children.Add(viewModePanel);
            result.Children.Add(filterEntry);

            return result;
        }
    }
}
