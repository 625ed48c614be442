/*
 * Shows the details of a selected code review or merge request in a side panel, switching between
 * a scrollable content panel and an empty-state message. UpdateSelectedObject first fills the
 * header, description, checks and attributes from the ReviewInfo it is given. It then starts a
 * background ThreadWaiter load of the owner's name, the resolved target, the destination branch,
 * the description and the reviewers, and applies the results when the operation completes. Each
 * new selection, and each Clear, cancels the waiter stored from the previous load before going on.
 * The view starts in the empty state, and the content panel is attached only when an object is
 * selected.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Layout;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;
using PlasticGui.WorkspaceWindow.QueryViews.MergeRequests;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo
{
    internal class MergeRequestDetailsView : DockPanel
    {
        internal Control ContentPanel => mContentPanel;
        internal Panel EmptyStatePanel => mEmptyStatePanel;
        internal MergeRequestDetailsHeaderPanel HeaderPanel => mHeaderPanel;
        internal MergeRequestDetailsDescriptionPanel DescriptionPanel => mDescriptionPanel;
        internal Expander ChecksSection => mChecksSection;
        internal InProgressMergeRequestStatusPanel ChecksPanel => mChecksPanel;
        internal Expander ReviewersSection => mReviewersSection;
        internal MergeRequestDetailsReviewersPanel ReviewersPanel => mReviewersPanel;
        internal RepObjectAttributesPanel AttributesPanel => mAttributesPanel;

        /// <summary>
        /// The out parameters from BuildComponents assign every readonly field, so all panels exist
        /// before any update method runs.
        /// </summary>
        internal MergeRequestDetailsView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            PlasticWindow window,
            ILaunchCodeReviewWindow mergeRequestWindowLauncher)
        {
            BuildComponents(
                wkInfo, repSpec,
                window, mergeRequestWindowLauncher,
                out mContentPanel,
                out mEmptyStatePanel,
                out mHeaderPanel,
                out mDescriptionPanel,
                out mChecksPanel,
                out mChecksSection,
                out mReviewersPanel,
                out mReviewersSection,
                out mAttributesPanel);
        }

        /// <summary>
        /// The pending load is cancelled first, then the parts that need no server calls are
        /// filled. The reviewers stay empty until LoadDetailsData finishes.
        /// </summary>
        internal void UpdateSelectedObject(
            RepositorySpec repSpec,
            ReviewInfo reviewInfo)
        {
            // The null-conditional covers the first selection, when no load has started yet.
            mLoadDetailsWaiter?.Cancel();

            ShowPanel(mContentPanel);

            mHeaderPanel.SetReviewInfo(repSpec, reviewInfo);
            mDescriptionPanel.SetReviewInfo(repSpec, reviewInfo);

            UpdateChecks(reviewInfo);

            mReviewersPanel.Clear();
            mAttributesPanel.Clear();

            mAttributesPanel.UpdateRepositorySpec(repSpec);
            // Attributes are read for the review's TargetId, with the title chosen by the target
            // type below.
            mAttributesPanel.UpdateInfo(reviewInfo.TargetId);

            mAttributesPanel.SetSectionTitle(
                GetAttributesSectionTitle(reviewInfo));

            LoadDetailsData(repSpec, reviewInfo);
        }

        internal void RefreshThemeColors()
        {
            mHeaderPanel.RefreshThemeColors();
        }

        /// <summary>
        /// Resets the header's resolved info, the description, the reviewers and the attributes,
        /// and shows the empty panel; the checks panel is left as it is.
        /// </summary>
        internal void Clear()
        {
            mLoadDetailsWaiter?.Cancel();
            mHeaderPanel.ClearResolvedInfo();
            mDescriptionPanel.Clear();
            mReviewersPanel.Clear();
            mAttributesPanel.Clear();

            ShowPanel(mEmptyStatePanel);
        }

        /// <summary>
        /// Disposes each child panel this view built.
        /// </summary>
        internal void Dispose()
        {
            mHeaderPanel.Dispose();
            mDescriptionPanel.Dispose();
            mChecksPanel.Dispose();
            mReviewersPanel.Dispose();
            mAttributesPanel.Dispose();
        }

        /// <summary>
        /// The checks section is hidden for plain code reviews. SetMergeRequestInfo runs only for
        /// merge requests, so the panel keeps its last content while hidden.
        /// </summary>
        void UpdateChecks(ReviewInfo reviewInfo)
        {
            mChecksSection.IsVisible = reviewInfo.IsMergeRequest;

            if (!reviewInfo.IsMergeRequest)
                return;

            mChecksPanel.SetMergeRequestInfo(reviewInfo);
        }

        /// <summary>
        /// A target of type Label gets the label attributes title; every other target type gets the
        /// review attributes title.
        /// </summary>
        static string GetAttributesSectionTitle(ReviewInfo reviewInfo)
        {
            PlasticLocalization.Name sectionTitle = reviewInfo.TargetType == ObjectType.Label
                ? PlasticLocalization.Name.DetailsLabelAttributes
                : PlasticLocalization.Name.DetailsReviewAttributes;

            return PlasticLocalization.GetString(sectionTitle);
        }

        /// <summary>
        /// The locals are written inside the worker delegate and read in the after-operation
        /// delegate, so both delegates share them through their closures.
        /// </summary>
        void LoadDetailsData(
            RepositorySpec repSpec,
            ReviewInfo reviewInfo)
        {
            string ownerUserName = string.Empty;
            RepObjectInfo reviewedObject = null;
            string destinationBranchName = string.Empty;
            ConversationComment description = null;
            List<Reviewer> reviewers = new List<Reviewer>();

            // Storing the waiter in the field lets the next selection or Clear cancel it. The
            // after-operation delegate checks its own captured waiter's Exception, not the field's
            // value.
            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);
            mLoadDetailsWaiter = waiter;

            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The five calls run in order, and an exception in one skips the ones after
                    // it.
                    ownerUserName = Plastic.API.GetUserName(
                        repSpec.Server,
                        reviewInfo.Owner);

                    reviewedObject = CodeReviewsOperations.ResolveTargetObject(
                        repSpec,
                        reviewInfo);

                    destinationBranchName = CodeReviewsOperations.GetDestinationBranchName(
                        repSpec,
                        reviewInfo);

                    description = CodeReviewsOperations.GetDescription(
                        repSpec,
                        reviewInfo.Id);

                    reviewers = PlasticGui.WorkspaceWindow.MergeRequest.Conversation.BuildReviewers.From(
                        repSpec.Server, reviewInfo.Owner, reviewInfo.Reviewers);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // On failure only the description is cleared. The header keeps the data set in
                    // UpdateSelectedObject, and the reviewers stay as cleared there.
                    if (waiter.Exception != null)
                    {
                        mDescriptionPanel.Clear();
                        ExceptionsHandler.HandleException(waiter.Exception);
                        return;
                    }

                    mHeaderPanel.SetResolvedInfo(
                        ownerUserName,
                        reviewedObject,
                        destinationBranchName);

                    mDescriptionPanel.SetDescription(description);

                    mReviewersPanel.SetReviewers(reviewers);
                });
        }

        /// <summary>
        /// Children always holds exactly one of the two panels. When the requested panel is already
        /// the only child, for example across two selections in a row, the method returns without
        /// detaching and re-adding it.
        /// </summary>
        void ShowPanel(Control panel)
        {
            if (Children.Count == 1 && Children[0] == panel)
                return;

            Children.Clear();
            Children.Add(panel);
        }

        /// <summary>
        /// Only the empty-state panel is added to Children here; the scroll viewer is returned
        /// through contentPanel and attached later by ShowPanel.
        /// </summary>
        void BuildComponents(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            PlasticWindow window,
            ILaunchCodeReviewWindow mergeRequestWindowLauncher,
            out Control contentPanel,
            out Panel emptyStatePanel,
            out MergeRequestDetailsHeaderPanel headerPanel,
            out MergeRequestDetailsDescriptionPanel descriptionPanel,
            out InProgressMergeRequestStatusPanel checksPanel,
            out Expander checksSection,
            out MergeRequestDetailsReviewersPanel reviewersPanel,
            out Expander reviewersSection,
            out RepObjectAttributesPanel attributesPanel)
        {
            Background = AppUiFramework.Theme.ThemeBrushes.GetBrush(AppUiFramework.Theme.ThemeBrushes.Name.Base);

            headerPanel = new MergeRequestDetailsHeaderPanel(
                wkInfo, mergeRequestWindowLauncher);

            descriptionPanel = new MergeRequestDetailsDescriptionPanel(
                new PlasticGuiMessage(window));

            checksPanel = InProgressMergeRequestStatusPanel.BuildForMergeRequestTooltip();
            checksSection = DetailsSectionExpander.Build(PlasticLocalization.GetString(
                PlasticLocalization.Name.DetailsReviewChecksSectionTitle), checksPanel);

            reviewersPanel = new MergeRequestDetailsReviewersPanel();
            reviewersSection = DetailsSectionExpander.Build(PlasticLocalization.GetString(
                PlasticLocalization.Name.DetailsReviewReviewersSectionTitle), reviewersPanel);

            // The attributes panel is created hidden.
            attributesPanel = new RepObjectAttributesPanel(
                repSpec,
                window.WorkspacePanel.WorkspaceView,
                window,
                true,
                true)
            {
                IsVisible = false
            };

            var scrollContent = new StackPanel();
            scrollContent.Children.Add(headerPanel);
            scrollContent.Children.Add(descriptionPanel);
            scrollContent.Children.Add(checksSection);
            scrollContent.Children.Add(reviewersSection);
            scrollContent.Children.Add(attributesPanel);
            scrollContent.Children.Add(AppUiFramework.ControlBuilder.Separators.CreateHorizontalSeparator());

            // With horizontal scrolling disabled, the content is sized to the view's width;
            // vertical scrolling appears only when the content is taller than the view.
            var scrollViewer = new ScrollViewer
            {
                HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Disabled,
                VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto,
                Content = scrollContent
            };

            contentPanel = scrollViewer;

            emptyStatePanel = BuildEmptyStatePanel();

            Children.Add(emptyStatePanel);
        }

        /// <summary>
        /// Builds a centered, wrapped message with a 20-pixel margin, shown when nothing is
        /// selected.
        /// </summary>
        static Panel BuildEmptyStatePanel()
        {
            var emptyState = new Panel();

            var emptyMessage = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeRequestDetailsEmptyState));
            emptyMessage.Foreground = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                AppUiFramework.Theme.ThemeBrushes.Name.BaseDetailsCaption);
            emptyMessage.VerticalAlignment = VerticalAlignment.Center;
            emptyMessage.Margin = new Avalonia.Thickness(20);
            emptyMessage.TextAlignment = Avalonia.Media.TextAlignment.Center;
            emptyMessage.TextWrapping = Avalonia.Media.TextWrapping.Wrap;

            emptyState.Children.Add(emptyMessage);
            return emptyState;
        }

        readonly Control mContentPanel;
        readonly Panel mEmptyStatePanel;
        readonly MergeRequestDetailsHeaderPanel mHeaderPanel;
        readonly MergeRequestDetailsDescriptionPanel mDescriptionPanel;
        readonly InProgressMergeRequestStatusPanel mChecksPanel;
        readonly Expander mChecksSection;
        readonly MergeRequestDetailsReviewersPanel mReviewersPanel;
        readonly Expander mReviewersSection;
        readonly RepObjectAttributesPanel mAttributesPanel;

        /// <summary>
        /// The most recently started background load; it is null until the first selection.
        /// </summary>
        IThreadWaiter mLoadDetailsWaiter;

        internal const int MIN_WIDTH = 351;

    }
}
