/*
 * Shows whether the merge request's branches conflict, as an icon, a title and a one-line
 * description, and in the merge-window variant adds a button that starts a merge to resolve them.
 * The constructor builds the controls and hides the section. SetConflictsInfo stores both branches
 * and swaps the icon and texts. The button click passes those stored branches back to the
 * ILaunchMergeTo owner. Dispose removes the click handler that BuildComponents registered, so it
 * must be called before the section is dropped.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

using Codice.CM.Common;
using Codice.Client.Common.EventTracking;
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel
{
    /// <summary>
    /// Docks the optional button to the right and lets the title and description fill the rest.
    /// </summary>
    internal class ConflictsSection : DockPanel
    {
        internal ConflictsSection(
            RepositorySpec repSpec,
            MergeSection.ILaunchMergeTo launchMergeTo,
            bool isForMergeWindow)
        {
            mRepSpec = repSpec;
            mLaunchMergeTo = launchMergeTo;

            BuildComponents(
                isForMergeWindow,
                out mConflictsIcon,
                out mConflictsTitle,
                out mConflictsDescription,
                out mSolveConflictsButton);

            // The section starts hidden; SetConflictsInfo changes only its content and the
            // button's visibility, never the section's own IsVisible.
            IsVisible = false;
        }

        internal void SetConflictsInfo(
            bool hasConflicts,
            BranchInfo reviewedBranch,
            BranchInfo baseBranch)
        {
            // Kept for the click handler; callers may pass null (SetMergeRequestInfo does), and
            // the click then does nothing.
            mReviewedBranchInfo = reviewedBranch;
            mBaseBranchInfo = baseBranch;

            mConflictsIcon.Source = hasConflicts
                ? PlasticImages.GetImage(PlasticImages.Name.StatusInfoMedium, ThemeBrushes.Name.DarkInfoIcon)
                : PlasticImages.GetImage(PlasticImages.Name.StatusSuccessMedium, ThemeBrushes.Name.DarkSuccessIcon);
            mConflictsTitle.Text = hasConflicts
                ? PlasticLocalization.GetString(PlasticLocalization.Name.ConflictsSectionWithConflictsTitle)
                : PlasticLocalization.GetString(PlasticLocalization.Name.ConflictsSectionNoConflictsTitle);
            mConflictsDescription.Text = hasConflicts
                ? PlasticLocalization.GetString(PlasticLocalization.Name.ConflictsSectionWithConflictsDescription)
                : PlasticLocalization.GetString(PlasticLocalization.Name.ConflictsSectionNoConflictsDescription);

            // The button exists only when built for the merge window; in the tooltip variant it is
            // null.
            if (mSolveConflictsButton != null)
                mSolveConflictsButton.IsVisible = hasConflicts;
        }

        internal void Dispose()
        {
            // Same null guard as above, because the handler was registered only when the button
            // was created.
            if (mSolveConflictsButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(mSolveConflictsButton, SolveConflictsButton_Click);
        }

        void SolveConflictsButton_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to merge until SetConflictsInfo has supplied both branches.
            if (mReviewedBranchInfo == null || mBaseBranchInfo == null)
                return;

            if (mLaunchMergeTo == null)
                return;

            TrackFeatureUseEvent.For(
                mRepSpec,
                "solve merge request conflicts");

            // The base branch goes in as the source and the reviewed branch as the destination,
            // the reverse of the merge section's button, so the base is brought into the reviewed
            // branch.
            mLaunchMergeTo.InWorkspace(
                mBaseBranchInfo,
                mReviewedBranchInfo);
        }

        void BuildComponents(
            bool isForMergeWindow,
            out Image conflictsIcon,
            out TextBlock conflictsTitle,
            out TextBlock conflictsDescription,
            out Button solveConflictsButton)
        {
            conflictsIcon = MergeRequestStatusSectionBuilder.CreateStatusIcon();
            conflictsTitle = MergeRequestStatusSectionBuilder.CreateSectionTitleTextBlock(isForMergeWindow);

            DockPanel titleContainer = new DockPanel();
            titleContainer.AddChildren(left: new Control[] { conflictsIcon, conflictsTitle });

            // Empty placeholder; SetConflictsInfo fills in the real text.
            conflictsDescription = MergeRequestStatusSectionBuilder.BuildDescriptionTextBlock(string.Empty);
            conflictsDescription.Margin = MergeRequestStatusSectionBuilder.BuildDescriptionMargin();
            conflictsDescription.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
            // No wrapping plus ellipsis keeps the description on one line when the button takes
            // space on the right.
            conflictsDescription.TextWrapping = Avalonia.Media.TextWrapping.NoWrap;
            conflictsDescription.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;

            StackPanel titleAndDescription = new StackPanel();
            titleAndDescription.Children.Add(titleContainer);
            titleAndDescription.Children.Add(conflictsDescription);

            // Tooltip variant: no button is created or registered, and the text fills the whole
            // panel.
            if (!isForMergeWindow)
            {
                solveConflictsButton = null;
                this.AddChildren(fill: titleAndDescription);
                return;
            }

            solveConflictsButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SolveConflictsButton));
            solveConflictsButton.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            solveConflictsButton.Margin = ControlBuilder.Margin.DefaultLeft;

            // Registered through the catcher so Dispose can remove the same handler later.
            mEventExceptionsCatcher.SetClickEvent(
                solveConflictsButton,
                SolveConflictsButton_Click);

            this.AddChildren(
                right: solveConflictsButton,
                fill: titleAndDescription);
        }

        readonly Image mConflictsIcon;
        readonly TextBlock mConflictsTitle;
        readonly TextBlock mConflictsDescription;
        readonly Button mSolveConflictsButton;

        /// <summary>
        /// The only mutable state, replaced on every SetConflictsInfo call.
        /// </summary>
        BranchInfo mReviewedBranchInfo;
        BranchInfo mBaseBranchInfo;
        readonly RepositorySpec mRepSpec;
        readonly MergeSection.ILaunchMergeTo mLaunchMergeTo;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
