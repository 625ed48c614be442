/*
 * A stack of a separator, an admin-only "bypass rules" checkbox and a merge button.
 * UpdateMergeButtonState recomputes the button's enabled state, primary styling and label from
 * state that SetApproved and SetMergeInfo store, and it runs again whenever the checkbox is
 * clicked. A normal merge is allowed when the request is approved, has no conflicts and is Open;
 * otherwise an admin on an Open request can tick the checkbox to enable it. A click hands the
 * reviewed branch as source and the base branch as destination to ILaunchMergeTo. The same
 * interface also serves ConflictsSection.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;

using Codice.CM.Common;
using Codice.Client.Common.EventTracking;
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel
{
    internal class MergeSection : StackPanel
    {
        /// <summary>
        /// Callback that starts a merge between two branches; InProgressMergeRequestStatusPanel
        /// implements it.
        /// </summary>
        internal interface ILaunchMergeTo
        {
            void InWorkspace(
                BranchInfo srcBranchInfo,
                BranchInfo dstBranchInfo);
        }

        internal MergeSection(
            RepositorySpec repSpec,
            ILaunchMergeTo launchMergeTo)
        {
            mRepSpec = repSpec;
            mLaunchMergeTo = launchMergeTo;
            BuildComponents(out mMergeButton, out mBypassRulesCheckBox);
        }

        /// <summary>
        /// SetApproved and SetMergeInfo can arrive in either order, since each one re-evaluates the
        /// whole button state.
        /// </summary>
        internal void SetApproved(bool isApproved)
        {
            mIsApproved = isApproved;
            UpdateMergeButtonState();
        }

        internal void SetMergeInfo(
            MergeRequestStatus status,
            BranchInfo reviewedBranch,
            BranchInfo baseBranch,
            bool hasConflicts,
            bool isCurrentUserAdmin)
        {
            mStatus = status;
            mHasConflicts = hasConflicts;
            mReviewedBranchInfo = reviewedBranch;
            mBaseBranchInfo = baseBranch;
            mIsCurrentUserAdmin = isCurrentUserAdmin;
            UpdateMergeButtonState();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mMergeButton, MergeButton_Click);
        }

        void MergeButton_Click(object sender, RoutedEventArgs e)
        {
            // Returns silently until SetMergeInfo has supplied both branches.
            if (mReviewedBranchInfo == null || mBaseBranchInfo == null)
                return;

            TrackFeatureUseEvent.For(
                mRepSpec,
                "merge from merge request");

            // Source branch is the mReviewedBranchInfo,
            // destination branch is the mBaseBranchInfo
            mLaunchMergeTo.InWorkspace(
                mReviewedBranchInfo,
                mBaseBranchInfo);
        }

        /// <summary>
        /// Ticking or unticking bypass changes both whether the button is enabled and its label.
        /// </summary>
        void BypassRulesCheckBox_Click(object sender, RoutedEventArgs e)
        {
            UpdateMergeButtonState();
        }

        void UpdateMergeButtonState()
        {
            // True when nothing blocks the merge: approved, no conflicts and status Open.
            bool wasMergedNormally =
                mIsApproved && !mHasConflicts && mStatus == MergeRequestStatus.Open;

            bool canBypassRules = mIsCurrentUserAdmin && mStatus == MergeRequestStatus.Open;

            // Example: Open, not approved, admin user makes the checkbox visible, and the button
            // stays disabled until it is ticked. Approved and conflict-free hides it again.
            mBypassRulesCheckBox.IsVisible = !wasMergedNormally && canBypassRules;

            // Clears a stale tick so a checkbox that is now hidden cannot keep the button enabled.
            if (wasMergedNormally || !canBypassRules)
                mBypassRulesCheckBox.IsChecked = false;

            mMergeButton.IsEnabled =
                wasMergedNormally || mBypassRulesCheckBox.IsChecked == true;

            // The primary look marks only the normal merge path; a bypass merge gets the plain
            // style.
            if (wasMergedNormally)
                mMergeButton.Classes.Add("primary");
            else
                mMergeButton.Classes.Remove("primary");

            // The label tells the user when the merge will bypass the rules.
            mMergeButton.Content = mBypassRulesCheckBox.IsChecked == true ?
                PlasticLocalization.GetString(PlasticLocalization.Name.BypassRulesAndMerge) :
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeButton);
        }

        void BuildComponents(
            out Button mergeButton,
            out CheckBox bypassRulesCheckBox)
        {
            Spacing = 5;

            mergeButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeButton));
            mergeButton.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            mEventExceptionsCatcher.SetClickEvent(mergeButton, MergeButton_Click);

            TextBlock bypassRulesTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.BypassRulesAndMergeDescription));
            bypassRulesTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.DarkErrorText);
            bypassRulesTextBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            bypassRulesTextBlock.TextWrapping = Avalonia.Media.TextWrapping.NoWrap;
            bypassRulesTextBlock.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
            // The tooltip repeats the full text, because the single-line label may be cut off with
            // an ellipsis.
            ToolTip.SetTip(bypassRulesTextBlock, bypassRulesTextBlock.Text);

            bypassRulesCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(bypassRulesTextBlock);
            bypassRulesCheckBox.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left;
            mEventExceptionsCatcher.SetClickEvent(bypassRulesCheckBox, BypassRulesCheckBox_Click);

            // Top-to-bottom order: separator, bypass checkbox, then the merge button.
            Children.Add(MergeRequestStatusSectionBuilder.CreateSectionSeparator());
            Children.Add(bypassRulesCheckBox);
            Children.Add(mergeButton);
        }

        /// <summary>
        /// Starts as Abandoned, so until SetMergeInfo supplies a status any update leaves the
        /// button disabled and the checkbox hidden.
        /// </summary>
        MergeRequestStatus mStatus = MergeRequestStatus.Abandoned;
        bool mIsApproved;
        bool mHasConflicts;
        bool mIsCurrentUserAdmin;
        BranchInfo mReviewedBranchInfo;
        BranchInfo mBaseBranchInfo;

        readonly Button mMergeButton;
        readonly CheckBox mBypassRulesCheckBox;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly RepositorySpec mRepSpec;
        readonly ILaunchMergeTo mLaunchMergeTo;
    }
}
