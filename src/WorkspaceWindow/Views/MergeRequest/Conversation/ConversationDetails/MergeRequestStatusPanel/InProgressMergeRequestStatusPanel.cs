/*
 * Stacks the review, separator, conflicts, draft and optional merge sections inside a border, in
 * two variants: a merge-window panel with border styling, a merge section and a solve-conflicts
 * button, and a tooltip panel with neither and with null repository and window references. Callers
 * push data through SetReviewInfo and SetMergeInfo, or through SetMergeRequestInfo, which fills
 * both from a ReviewInfo. Each setter forwards to the child sections. The panel implements
 * ILaunchMergeTo itself, so both the conflicts and merge buttons return to InWorkspace, which
 * opens or creates a workspace and starts an interval merge there. Dispose must run to unhook the
 * children's click handlers.
 */
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.MergeRequest;
using static PlasticAvalonia.LaunchWindow;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel
{
    /// <summary>
    /// Passed as this to the conflicts and merge sections, which call back into InWorkspace.
    /// </summary>
    internal class InProgressMergeRequestStatusPanel : Border, MergeSection.ILaunchMergeTo
    {
        internal ReviewSection ReviewSection { get { return mReviewSection; } }

        internal static
            InProgressMergeRequestStatusPanel BuildForMergeWindow(
            RepositorySpec repSpec,
            IWindowHandler launchWindowHandler,
            PlasticWindow plasticWindow)
        {
            return new InProgressMergeRequestStatusPanel(
                repSpec,
                launchWindowHandler,
                plasticWindow,
                true);
        }

        /// <summary>
        /// With isForMergeWindow false, no merge section or solve button is built, so the null
        /// references are never used to launch a merge.
        /// </summary>
        internal static
            InProgressMergeRequestStatusPanel BuildForMergeRequestTooltip()
        {
            return new InProgressMergeRequestStatusPanel(null, null, null, false);
        }

        InProgressMergeRequestStatusPanel(
            RepositorySpec repSpec,
            IWindowHandler launchWindowHandler,
            PlasticWindow plasticWindow,
            bool isForMergeWindow)
        {
            mRepSpec = repSpec;
            mLaunchWindowHandler = launchWindowHandler;
            mPlasticWindow = plasticWindow;

            BuildComponents(
                repSpec,
                isForMergeWindow,
                out mReviewSection,
                out mReviewSectionSeparator,
                out mConflictsSection,
                out mDraftSection,
                out mMergeSection);
        }

        internal void Dispose()
        {
            mConflictsSection.Dispose();
            // Null-conditional because only the merge-window variant has a merge section.
            mMergeSection?.Dispose();
        }

        internal void SetReviewInfo(
            CodeReviewStatus reviewStatus,
            List<CodeReviewerInfo> reviewers,
            bool isReviewRequired)
        {
            mReviewSection.SetReviewInfo(reviewStatus, reviewers, isReviewRequired);
            // reviewers must not be null here because its Count is read; SetMergeRequestInfo
            // substitutes an empty list.
            mMergeSection?.SetApproved(
                MergeRequestHealth.IsApproved(reviewStatus, reviewers.Count, isReviewRequired));
        }

        internal void SetMergeInfo(
            MergeRequestStatus status,
            BranchInfo reviewedBranch,
            BranchInfo baseBranch,
            bool hasConflicts,
            bool isCurrentUserAdmin)
        {
            bool isDraft = status == MergeRequestStatus.Draft;

            mDraftSection.IsVisible = isDraft;
            // Reads the review section's current visibility, so SetReviewInfo should run before
            // SetMergeInfo; SetMergeRequestInfo keeps that order.
            mReviewSectionSeparator.IsVisible = mReviewSection.IsVisible && isDraft;

            mConflictsSection.SetConflictsInfo(
                hasConflicts,
                reviewedBranch,
                baseBranch);

            mMergeSection?.SetMergeInfo(
                status,
                reviewedBranch,
                baseBranch,
                hasConflicts,
                isCurrentUserAdmin);
        }

        internal void SetMergeRequestInfo(ReviewInfo mergeRequest)
        {
            // isReviewRequired is passed as true, so the review section always shows on this path,
            // even with no reviewers.
            SetReviewInfo(
                (CodeReviewStatus)mergeRequest.StatusId,
                mergeRequest.Reviewers ?? new List<CodeReviewerInfo>(),
                true);

            // No branches, no conflicts and no admin rights are passed, so the conflicts section
            // shows its no-conflicts state and any merge click returns early.
            SetMergeInfo(
                mergeRequest.MergeRequestStatus,
                null,
                null,
                false,
                false);
        }

        /// <summary>
        /// The callback receives the window that holds the workspace and uses its sidebar to launch
        /// an interval merge from source to destination.
        /// </summary>
        void MergeSection.ILaunchMergeTo.InWorkspace(BranchInfo srcBranchInfo, BranchInfo dstBranchInfo)
        {
            OpenOrCreateWorkspace.ForRepository(
                mRepSpec,
                mPlasticWindow,
                mLaunchWindowHandler,
                delegate(PlasticWindow plasticWindow, WorkspaceInfo wkInfo)
            {
                IMergeViewLauncher mergeViewLauncher = plasticWindow.WorkspacePanel.WorkspaceView.Sidebar;
                mergeViewLauncher.MergeFromInterval(
                    mRepSpec, srcBranchInfo, dstBranchInfo, EnumMergeType.IntervalMerge, false);
            });
        }

        void BuildComponents(
            RepositorySpec repSpec,
            bool isForMergeWindow,
            out ReviewSection reviewSection,
            out Panel reviewSectionSeparator,
            out ConflictsSection conflictsSection,
            out DraftSection draftSection,
            out MergeSection mergeSection)
        {
            // Only the merge window gets the rounded frame and padding; the tooltip panel stays
            // unframed.
            if (isForMergeWindow)
            {
                CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Small);
                BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.WindowSectionListSeparator);
                BorderThickness = new Avalonia.Thickness(1.0);
                Padding = new Avalonia.Thickness(20.0, 10.0);
            }

            reviewSection = new ReviewSection(isForMergeWindow);
            reviewSectionSeparator = MergeRequestStatusSectionBuilder.CreateSectionSeparator();

            conflictsSection = new ConflictsSection(
                repSpec,
                this,
                isForMergeWindow);

            draftSection = new DraftSection(isForMergeWindow);
            // Hidden until SetMergeInfo reports a Draft status.
            draftSection.IsVisible = false;

            mergeSection = isForMergeWindow ? new MergeSection(
                repSpec,
                this) : null;

            // Top-to-bottom order: review, separator, conflicts, draft, then the merge section
            // when present.
            StackPanel content = new StackPanel();
            content.Children.Add(reviewSection);
            content.Children.Add(reviewSectionSeparator);
            content.Children.Add(conflictsSection);
            content.Children.Add(draftSection);

            if (mergeSection != null)
                content.Children.Add(mergeSection);

            Child = content;
        }

        readonly DraftSection mDraftSection;
        readonly ReviewSection mReviewSection;
        readonly Panel mReviewSectionSeparator;
        readonly ConflictsSection mConflictsSection;
        readonly MergeSection mMergeSection;
        readonly RepositorySpec mRepSpec;
        readonly IWindowHandler mLaunchWindowHandler;
        readonly PlasticWindow mPlasticWindow;
    }
}
