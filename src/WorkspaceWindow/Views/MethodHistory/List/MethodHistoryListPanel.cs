/*
 * Builds the list side of a method history: a toolbar with load-more and options buttons, above a
 * list of revisions. MethodHistoryRevisionList filters and sorts the revisions. MethodHistoryList
 * shows them and pushes the selected one into the details panel. The toolbar forwards load-more
 * and filter clicks to the IRevisionLoader the owner supplies, while the options button only shows
 * or hides the two filter checkboxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MethodHistory;

using PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.Details;

namespace PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.List
{
    /// <summary>
    /// LoadRevisions backs the load-more button, and UpdateRevisionsList backs both filter
    /// checkboxes.
    /// </summary>
    internal interface IRevisionLoader
    {
        void LoadRevisions();
        void UpdateRevisionsList();
    }

    /// <summary>
    /// The revisions shown, newest first: all of them, or only those that contain the method, or
    /// only those that change it.
    /// </summary>
    internal class MethodHistoryRevisionList
    {
        internal List<MethodHistoryRevision> Revisions { get; private set; }

        internal MethodHistoryRevisionList(
            string wkPath,
            RepositorySpec repSpec,
            List<MethodHistoryRevision> revisions,
            bool bOnlyContainingMethod,
            bool bOnlyChangingMethod)
        {
            // Status strings are compared against this localized text, so they must come from the
            // same localization to count as unchanged.
            string unchanged = PlasticLocalization.GetString(PlasticLocalization.Name.MethodUnchanged);

            // The filters run before the sort on changeset id. Example: changeset 3 lacks the
            // method, 5 contains it unchanged and 7 contains it changed. No flags give 7, 5, 3;
            // only containing gives 7, 5; only changing gives 7, since a changing revision must
            // also contain the method.
            Revisions = revisions
                .Where(r => !bOnlyContainingMethod || r.ContainsMethod)
                .Where(r => !bOnlyChangingMethod || (r.ContainsMethod && r.StatusString != unchanged))
                .OrderByDescending(r => r.Revision.ChangesetId)
                .ToList();
        }
    }

    internal class ToolbarPanel : StackPanel, IDisposable
    {
        internal Button LoadMoreButton { get { return mLoadMoreButton; } }
        internal Button OptionsButton { get { return mOptionsButton; } }
        /// <summary>
        /// A null, indeterminate check state counts as unchecked.
        /// </summary>
        internal bool IsContainsMethodChecked { get { return mContainsMethodCheckBox.IsChecked == true; } }
        internal bool IsMethodDiffChecked { get { return mMethodDiffCheckBox.IsChecked == true; } }

        internal ToolbarPanel(IRevisionLoader revisionLoader)
        {
            mRevisionLoader = revisionLoader;

            mLoadMoreButton = Buttons.CreateButton(string.Empty);
            mEventExceptionsCatcher.SetClickEvent(mLoadMoreButton, LoadMoreButton_Click);

            mOptionsButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.MethodHistoryOptions));
            mEventExceptionsCatcher.SetClickEvent(mOptionsButton, OptionsButton_Click);

            mContainsMethodCheckBox = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.MethodHistoryContainsMethod));
            mMethodDiffCheckBox = Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.MethodHistoryMethodDiff));
            // Both checkboxes share one handler, since a change to either calls for the same list
            // update.
            mEventExceptionsCatcher.SetClickEvent(mContainsMethodCheckBox, Filter_Click);
            mEventExceptionsCatcher.SetClickEvent(mMethodDiffCheckBox, Filter_Click);

            mFiltersPanel = new StackPanel();
            // The filters start hidden; the options button toggles them without reloading
            // anything.
            mFiltersPanel.IsVisible = false;
            mFiltersPanel.Children.Add(mContainsMethodCheckBox);
            mFiltersPanel.Children.Add(mMethodDiffCheckBox);

            StackPanel buttons = new StackPanel();
            buttons.Orientation = Orientation.Horizontal;
            buttons.Children.Add(mLoadMoreButton);
            buttons.Children.Add(mOptionsButton);

            Children.Add(buttons);
            Children.Add(mFiltersPanel);
        }

        /// <summary>
        /// Detaches the same four click handlers through the same catcher that attached them.
        /// </summary>
        public void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mLoadMoreButton, LoadMoreButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mOptionsButton, OptionsButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mContainsMethodCheckBox, Filter_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mMethodDiffCheckBox, Filter_Click);
        }

        void LoadMoreButton_Click(object sender, EventArgs e)
        {
            mRevisionLoader.LoadRevisions();
        }

        void OptionsButton_Click(object sender, EventArgs e)
        {
            mFiltersPanel.IsVisible = !mFiltersPanel.IsVisible;
        }

        void Filter_Click(object sender, EventArgs e)
        {
            mRevisionLoader.UpdateRevisionsList();
        }

        readonly Button mLoadMoreButton;
        readonly Button mOptionsButton;
        readonly CheckBox mContainsMethodCheckBox;
        readonly CheckBox mMethodDiffCheckBox;
        readonly StackPanel mFiltersPanel;
        readonly IRevisionLoader mRevisionLoader;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }

    /// <summary>
    /// The list of revisions; the selected one shows in the details panel.
    /// </summary>
    internal class MethodHistoryList : OverlayProgressControl
    {
        internal OverlayProgressControl OverlayProgressControl { get { return this; } }

        internal MethodHistoryList(MethodHistoryDetailsPanel detailsPanel)
        {
            mDetailsPanel = detailsPanel;

            mListBox = new ListBox();
            mListBox.SelectionChanged += ListBox_SelectionChanged;
            AddTargetControl(mListBox);
        }

        internal void Update(MethodHistoryRevisionList list, long selectedRevisionId)
        {
            mRevisions = list.Revisions;
            // Item texts are built in the same order as mRevisions, so a list index also indexes
            // the revision list.
            mListBox.ItemsSource = mRevisions.Select(r => PlasticLocalization.GetString(
                PlasticLocalization.Name.MethodHistoryRevision,
                r.Revision.ChangesetId, r.StatusString)).ToList();

            // Matching is on the revision id, not the changeset id. If no row matches, the first
            // row is picked, and an empty list gets -1, no selection; for example, ids 40 and 41
            // with 99 requested select index 0.
            int selected = mRevisions.FindIndex(r => r.Revision.Id == selectedRevisionId);
            mListBox.SelectedIndex = selected >= 0 ? selected : (mRevisions.Count > 0 ? 0 : -1);
        }

        internal void ShowDetails()
        {
            int index = mListBox.SelectedIndex;
            // A negative index means no selection and passes null, so the details panel clears;
            // mRevisions starts empty, so this also holds before any Update.
            mDetailsPanel.ShowRevision(index < 0 ? null : mRevisions[index]);
        }

        void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each selection change, whether by the user or by Update setting SelectedIndex,
            // refreshes the details panel.
            ShowDetails();
        }

        List<MethodHistoryRevision> mRevisions = new List<MethodHistoryRevision>();

        readonly ListBox mListBox;
        readonly MethodHistoryDetailsPanel mDetailsPanel;
    }

    internal class MethodHistoryListPanel : DockPanel, IDisposable
    {
        internal ToolbarPanel ToolbarPanel { get { return mToolbarPanel; } }
        internal MethodHistoryList MethodHistoryList { get { return mMethodHistoryList; } }

        internal MethodHistoryListPanel(
            RepositorySpec repSpec,
            MethodHistoryDetailsPanel detailsPanel,
            IRevisionLoader revisionLoader)
        {
            mToolbarPanel = new ToolbarPanel(revisionLoader);
            mMethodHistoryList = new MethodHistoryList(detailsPanel);

            // The toolbar is docked at the top, and the list, added last, fills the rest.
            DockPanel.SetDock(mToolbarPanel, Dock.Top);
            Children.Add(mToolbarPanel);
            Children.Add(mMethodHistoryList);
        }

        internal void UpdateData(MethodHistoryRevisionList list, long selectedRevisionId)
        {
            mMethodHistoryList.Update(list, selectedRevisionId);
        }

        public void Dispose()
        {
            mToolbarPanel.Dispose();
        }

        readonly ToolbarPanel mToolbarPanel;
        readonly MethodHistoryList mMethodHistoryList;
    }
}
