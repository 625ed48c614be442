/*
 * Builds the details side of a method's history: a header with the selected revision's title and a
 * changeset diff button, above a read-only monospaced text box holding the method's body.
 * ShowRevision drives both parts from one revision or null. The header's button passes the
 * revision's changeset id to the ILaunchDiffs implementation the owner supplies.
 */
using System;

using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MethodHistory;

namespace PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.Details
{
    /// <summary>
    /// Opens diffs for a branch, a changeset or the whole item; these panels use only the changeset
    /// call.
    /// </summary>
    internal interface ILaunchDiffs
    {
        void LaunchBranchDiffs(BranchInfo branchInfo);
        void LaunchChangesetDiffs(long changesetId);
        void LaunchDifferences();
    }

    /// <summary>
    /// The title of the selected revision and a button that opens its changeset's diffs.
    /// </summary>
    internal class MethodHistoryHeaderPanel : DockPanel, IDisposable
    {
        internal ButtonGroup FullDifferencesButtonGroup { get { return mFullDifferencesButtonGroup; } }

        internal MethodHistoryHeaderPanel(ILaunchDiffs launchDiffs)
        {
            mLaunchDiffs = launchDiffs;

            mTitle = TextBlocks.CreateTextBlock();

            mDiffButton = Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.MethodHistoryDiffChangeset));
            // Starts disabled because no revision is selected yet; Update enables it once a
            // revision is given.
            mDiffButton.IsEnabled = false;
            mEventExceptionsCatcher.SetClickEvent(mDiffButton, DiffButton_Click);

            mFullDifferencesButtonGroup = ButtonGroups.CreateButtonGroup();
            mFullDifferencesButtonGroup.Children.Add(mDiffButton);

            // The button group is docked right and added before the title, so the title, as the
            // last child, fills the remaining width.
            DockPanel.SetDock(mFullDifferencesButtonGroup, Dock.Right);
            Children.Add(mFullDifferencesButtonGroup);
            Children.Add(mTitle);
        }

        internal void Update(MethodHistoryRevision revision)
        {
            mRevision = revision;
            // Null clears the title; otherwise the localized pattern is filled with the changeset
            // id and the status text.
            mTitle.Text = revision == null ? string.Empty : PlasticLocalization.GetString(
                PlasticLocalization.Name.MethodHistoryRevision,
                revision.Revision.ChangesetId, revision.StatusString);
            mDiffButton.IsEnabled = revision != null;
        }

        public void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mDiffButton, DiffButton_Click);
        }

        void DiffButton_Click(object sender, EventArgs e)
        {
            // A click that reaches the handler with no revision stored does nothing.
            if (mRevision != null)
                mLaunchDiffs.LaunchChangesetDiffs(mRevision.Revision.ChangesetId);
        }

        MethodHistoryRevision mRevision;

        readonly TextBlock mTitle;
        readonly Button mDiffButton;
        readonly ButtonGroup mFullDifferencesButtonGroup;
        readonly ILaunchDiffs mLaunchDiffs;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }

    /// <summary>
    /// The method's text in the selected revision, below its header.
    /// </summary>
    internal class MethodHistoryDetailsPanel : DockPanel, IDisposable
    {
        internal MethodHistoryHeaderPanel HeaderPanel { get { return mHeaderPanel; } }

        internal MethodHistoryDetailsPanel(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window parentWindow,
            string cmPath,
            long itemId,
            ILaunchDiffs launchDiffs,
            string methodName,
            string localPath,
            MethodHistoryController controller)
        {
            mHeaderPanel = new MethodHistoryHeaderPanel(launchDiffs);

            mMethodText = new TextBox();
            // Read-only: the method text can be viewed and selected but not changed.
            mMethodText.IsReadOnly = true;
            mMethodText.AcceptsReturn = true;
            mMethodText.FontFamily = new FontFamily("monospace");

            DockPanel.SetDock(mHeaderPanel, Dock.Top);
            Children.Add(mHeaderPanel);
            Children.Add(mMethodText);
        }

        internal void ShowRevision(MethodHistoryRevision revision)
        {
            // The header is updated first, for null too, so its title and button state match the
            // text below.
            mHeaderPanel.Update(revision);

            if (revision == null)
            {
                mMethodText.Text = string.Empty;
                return;
            }

            // A revision where the method is absent shows a localized notice in place of method
            // text.
            mMethodText.Text = revision.ContainsMethod ?
                revision.MethodText :
                PlasticLocalization.GetString(PlasticLocalization.Name.MethodHistoryNoMethod);
        }

        public void Dispose()
        {
            mHeaderPanel.Dispose();
        }

        readonly MethodHistoryHeaderPanel mHeaderPanel;
        readonly TextBox mMethodText;
    }
}
