/*
 * Builds the header for a code review or merge request as two stacked rows: a title row that
 * switches between a read-only label and an editable text box, with edit, save and cancel buttons
 * and a review status badge, and a subtitle row with a merge request status badge, leading text
 * and the destination branch. The panel only holds controls. User events go to
 * TitlePanelOperations, which calls back through ITitlePanel to change the editing mode, the
 * buttons and the Save button's enabled state. The subtitle row is shown only while its status
 * badge or its text is visible. Dispose unhooks the handlers that BuildTitleRow registers and
 * disposes the branch dropdown.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.MergeRequest;
using PlasticGui.WorkspaceWindow.MergeRequest.Header;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Header
{
    /// <summary>
    /// Implements ITitlePanel explicitly, so the callbacks used by TitlePanelOperations are reached
    /// only through that interface and not through the panel's own members.
    /// </summary>
    internal class TitlePanel : StackPanel, TitlePanelOperations.ITitlePanel
    {
        internal TitlePanel(
            RepositorySpec repSpec,
            long reviewId,
            bool isMergeRequest,
            string reviewTitle,
            IHeaderPanelOperations headerPanelOperations,
            IRefreshableView codeReviewView,
            IWorkspaceWindow workspaceWindow,
            Window parentWindow,
            GuiHelpEvents guiHelpEvents)
        {
            mRepSpec = repSpec;
            mParentWindow = parentWindow;
            mGuiHelpEvents = guiHelpEvents;

            // Assigned before BuildComponents, so mOperations is already set when the destination
            // dropdown's selection delegate, created there, reads it; the operations object
            // receives this panel before its control fields are built.
            mOperations = new TitlePanelOperations(
                repSpec, reviewId, isMergeRequest,
                headerPanelOperations,
                codeReviewView,
                workspaceWindow,
                this,
                new PlasticGuiMessage(parentWindow));

            // Readonly fields can only be set in a constructor, so the controls come back through
            // out parameters instead of being assigned inside the builder methods; the formatted
            // title seeds both the label and the text box.
            BuildComponents(
                CommentFormatter.GetFormattedComment(reviewTitle),
                out mSubtitleRow,
                out mMergeRequestStatusBadge,
                out mSubtitleText,
                out mDestinationDropDown,
                out mDestinationTextBlock,
                out mConflictsBadge,
                out mTitleEntry,
                out mEditableTitle,
                out mBuildStatusIcon,
                out mEditButton,
                out mSaveButton,
                out mCancelButton,
                out mReviewStatusBadge);

            // Merge requests show their status with the badge in the subtitle row (see
            // SetMergeRequestStatus), so the review badge in the title row is hidden for them.
            if (isMergeRequest)
            {
                mReviewStatusBadge.IsVisible = false;
            }

            // Called last, after every control field has been assigned by BuildComponents.
            mOperations.Initialize();
        }

        /// <summary>
        /// Only the badge's look is updated here, not its visibility, so for a merge request the
        /// badge stays hidden as the constructor left it.
        /// </summary>
        internal void SetReviewStatus(CodeReviewStatus status)
        {
            CodeReviewStatusVisuals.UpdateBadgeStatus(mReviewStatusBadge, status);
        }

        internal void SetMergeRequestStatus(bool isMergeRequest, MergeRequestStatus mergeRequestStatus)
        {
            // A non-merge-request or an Undefined status hides the badge; in both branches the
            // subtitle row's visibility is then recomputed, because the badge is one of its two
            // inputs.
            if (isMergeRequest && mergeRequestStatus != MergeRequestStatus.Undefined)
            {
                MergeRequestStatusVisuals.UpdateBadgeStatus(mMergeRequestStatusBadge, mergeRequestStatus);
                mMergeRequestStatusBadge.IsVisible = true;
                UpdateSubtitleRowVisibility();
            }
            else
            {
                mMergeRequestStatusBadge.IsVisible = false;
                UpdateSubtitleRowVisibility();
            }
        }

        internal void SetSubtitle(
            string leadingText,
            long sourceBranchId,
            List<BranchInfo> destinationBranches,
            long selectedDestinationBranchId,
            bool isDestinationEditable)
        {
            // An empty leading text or an empty branch list hides the text and both forms of the
            // destination. The row then stays visible only if the merge request badge is showing.
            // A null branch list would throw at Count.
            if (string.IsNullOrEmpty(leadingText) || destinationBranches.Count == 0)
            {
                mSubtitleText.IsVisible = false;
                mDestinationDropDown.IsVisible = false;
                mDestinationTextBlock.IsVisible = false;
                UpdateSubtitleRowVisibility();
                return;
            }

            mSubtitleText.Text = leadingText;

            // The dropdown is filled and its selection is set first, so the read-only label below
            // can copy the branch it selected.
            mDestinationDropDown.SetForDestination(
                sourceBranchId,
                destinationBranches,
                selectedDestinationBranchId);

            // Falls back to an empty string when the dropdown ends up with no selected branch, so
            // the label is never given null.
            mDestinationTextBlock.Text = mDestinationDropDown.SelectedBranch?.Name ?? string.Empty;

            mSubtitleText.IsVisible = true;
            // Exactly one form of the destination is shown: with isDestinationEditable true the
            // dropdown is visible and the label hidden; with false the label shows the selected
            // branch's name and the dropdown is hidden.
            mDestinationDropDown.IsVisible = isDestinationEditable;
            mDestinationTextBlock.IsVisible = !isDestinationEditable;

            UpdateSubtitleRowVisibility();
        }

        void UpdateSubtitleRowVisibility()
        {
            // The destination controls and the conflicts badge do not affect this result, because
            // SetSubtitle shows the destination only together with the subtitle text. Example:
            // badge hidden and text hidden hides the whole row.
            mSubtitleRow.IsVisible = mMergeRequestStatusBadge.IsVisible || mSubtitleText.IsVisible;
        }

        /// <summary>
        /// The decision is made by TitlePanelOperations; cancel is whatever value it sets.
        /// </summary>
        internal void HandleUnsavedTitle(out bool cancel)
        {
            mOperations.HandleUnsavedTitle(out cancel);
        }

        /// <summary>
        /// Undoes each registration made in BuildTitleRow: three click handlers and the text
        /// observer. The class does not implement IDisposable, so an owner must call this
        /// explicitly.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mEditButton, EditTitleButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mSaveButton, SaveTitleButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelTitleButton_Click);
            mEventExceptionsCatcher.UnsetObservableTextProperty(mEditableTitle, TitleTextBox_TextChanged);

            mDestinationDropDown.Dispose();
        }

        string TitlePanelOperations.ITitlePanel.GetTitle()
        {
            // Returns the text box contents, which may be an unsaved edit rather than the text
            // shown in the label.
            return mEditableTitle.Text;
        }

        void TitlePanelOperations.ITitlePanel.ResetTitle()
        {
            // Discards the edit by copying back the label's text, which holds the last committed
            // title.
            mEditableTitle.Text = mTitleEntry.Text;
        }

        void TitlePanelOperations.ITitlePanel.SetTitleEditable()
        {
            // The label and the text box share one cell in titleContent, so hiding one and showing
            // the other swaps them in place; focus lets typing begin at once.
            mTitleEntry.IsVisible = false;
            mEditableTitle.IsVisible = true;
            mEditableTitle.Focus();
        }

        void TitlePanelOperations.ITitlePanel.SetTitleReadOnly()
        {
            mTitleEntry.IsVisible = true;
            mEditableTitle.IsVisible = false;
            // Commits the edit: the label and the parent window's title both take the text box
            // contents. Example: after editing the title to "Fix login", both the header and the
            // window read "Fix login".
            mTitleEntry.Text = mEditableTitle.Text;
            mParentWindow.Title = mEditableTitle.Text;
        }

        void TitlePanelOperations.ITitlePanel.UpdateButtonsVisibility(
            bool isEditButtonVisible,
            bool isSaveButtonVisible,
            bool isCancelButtonVisible)
        {
            mEditButton.IsVisible = isEditButtonVisible;
            mSaveButton.IsVisible = isSaveButtonVisible;
            mCancelButton.IsVisible = isCancelButtonVisible;
        }

        void TitlePanelOperations.ITitlePanel.EnableSaveButton()
        {
            mSaveButton.IsEnabled = true;
        }

        void TitlePanelOperations.ITitlePanel.DisableSaveButton()
        {
            mSaveButton.IsEnabled = false;
        }

        /// <summary>
        /// The new text is ignored; every change only marks the title dirty, and the operations
        /// object decides what that means for the Save button.
        /// </summary>
        void TitleTextBox_TextChanged(string text)
        {
            mOperations.SetTitleDirty();
        }

        void EditTitleButton_Click(object sender, EventArgs e)
        {
            mOperations.EnableEditionMode();
        }

        void SaveTitleButton_Click(object sender, EventArgs e)
        {
            mOperations.UpdateTitle();
        }

        void CancelTitleButton_Click(object sender, EventArgs e)
        {
            mOperations.DiscardChanges();
        }

        void BuildComponents(
            string reviewTitle,
            out Panel subtitleRow,
            out BadgePanel mergeRequestStatusBadge,
            out TextBlock subtitleText,
            out BranchDropDown destinationDropDown,
            out TextBlock destinationTextBlock,
            out BadgePanel conflictsBadge,
            out TextBlock titleEntry,
            out TextBox editableTitle,
            out Image buildStatusIcon,
            out Button editButton,
            out Button saveButton,
            out Button cancelButton,
            out BadgePanel reviewStatusBadge)
        {
            // The panel is a vertical stack, so the order of the Children.Add calls below puts the
            // title row above the subtitle row.
            Orientation = Orientation.Vertical;
            VerticalAlignment = VerticalAlignment.Center;
            Margin = new Thickness(0, 4, 0, 6);

            // Built first but added second, so the subtitle row ends up below the title row.
            subtitleRow = BuildSubtitleRow(
                out mergeRequestStatusBadge,
                out subtitleText,
                out destinationDropDown,
                out destinationTextBlock,
                out conflictsBadge);

            Children.Add(BuildTitleRow(
                reviewTitle,
                out titleEntry,
                out editableTitle,
                out buildStatusIcon,
                out editButton,
                out saveButton,
                out cancelButton,
                out reviewStatusBadge));

            Children.Add(subtitleRow);
        }

        Panel BuildTitleRow(
            string reviewTitle,
            out TextBlock titleEntry,
            out TextBox editableTitle,
            out Image buildStatusIcon,
            out Button editButton,
            out Button saveButton,
            out Button cancelButton,
            out BadgePanel reviewStatusBadge)
        {
            // Left-aligned, so the row takes the width of its content rather than stretching
            // across the header.
            DockPanel result = new DockPanel();
            result.HorizontalAlignment = HorizontalAlignment.Left;
            result.Margin = new Thickness(0, 0, 0, 1);

            titleEntry = AppUiFramework.ControlBuilder.TextBlocks.CreateSelectableTextBlockAutoTooltip();
            AppUiFramework.ControlBuilder.TextBlocks.AddH5Class(titleEntry);
            titleEntry.Text = reviewTitle;
            titleEntry.FontWeight = FontWeight.SemiBold;
            titleEntry.VerticalAlignment = VerticalAlignment.Center;
            titleEntry.Margin = new Thickness(8, 0);
            titleEntry.TextTrimming = TextTrimming.CharacterEllipsis;

            editableTitle = AppUiFramework.ControlBuilder.TextBoxes.CreateTextBox();
            AppUiFramework.ControlBuilder.TextBoxes.AddH5Class(editableTitle);
            editableTitle.Text = reviewTitle;
            editableTitle.FontWeight = FontWeight.SemiBold;
            editableTitle.VerticalAlignment = VerticalAlignment.Center;
            editableTitle.Margin = new Thickness(0, 0);
            editableTitle.Padding = new Thickness(8, 0);
            // The chained assignment sets both MinHeight and MaxHeight to 26, fixing the box's
            // height; the buttons in this row use the same value.
            editableTitle.MaxHeight = editableTitle.MinHeight = 26;
            // Starts hidden, because the panel opens in read-only mode with the label showing.
            editableTitle.IsVisible = false;
            // Registered through the shared catcher so that Dispose can remove it with the same
            // instance.
            mEventExceptionsCatcher.SetObservableTextProperty(editableTitle, TitleTextBox_TextChanged);

            editButton = AppUiFramework.ControlBuilder.Buttons.CreateFlatButton(string.Empty);
            // Shows an icon instead of text; the empty string passed above only creates the
            // button.
            editButton.Content = AppUiFramework.ControlBuilder.Images.CreateImage(
                AppUiFramework.PlasticImages.GetImage(AppUiFramework.PlasticImages.Name.IconEditEnabled),
                18);
            editButton.Padding = new Thickness(8, 0, 8, 2);
            editButton.MaxHeight = editButton.MinHeight = 26;
            mEventExceptionsCatcher.SetClickEvent(editButton, EditTitleButton_Click);

            saveButton = AppUiFramework.ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton));
            mEventExceptionsCatcher.SetClickEvent(saveButton, SaveTitleButton_Click);
            saveButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            saveButton.MaxHeight = saveButton.MinHeight = 26;

            cancelButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mEventExceptionsCatcher.SetClickEvent(cancelButton, CancelTitleButton_Click);
            cancelButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            cancelButton.MaxHeight = cancelButton.MinHeight = 26;

            // Save and Cancel get the same width, whatever the lengths of their localized labels.
            AppUiFramework.Controls.UniformControlWidth.MakeUniformWidths(
                new Button[] { saveButton, cancelButton });

            // Starts hidden, and nothing in this class changes its visibility.
            buildStatusIcon = new Image
            {
                Height = 14,
                Width = 14,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5, 0),
                IsVisible = false
            };

            reviewStatusBadge = new BadgePanel
            {
                Margin = new Thickness(10, 0, 20, 0),
                Padding = new Thickness(6, 3),
                VerticalAlignment = VerticalAlignment.Center
            };

            // A plain Panel stacks its children in the same space, so the label and the text box
            // occupy one position and only the visible one is seen.
            Panel titleContent = new Panel();
            titleContent.Children.Add(titleEntry);
            titleContent.Children.Add(editableTitle);

            // Puts titleContent in the middle slot and the buttons, icon and review badge in the
            // next group, in the order they appear in the array.
            DockPanelExtensions.AddChildren(
                result,
                null,
                null,
                titleContent,
                new Control[]
                {
                    editButton, saveButton, cancelButton,
                    buildStatusIcon, reviewStatusBadge
                },
                null);

            return result;
        }

        Panel BuildSubtitleRow(
            out BadgePanel mergeRequestStatusBadge,
            out TextBlock subtitleText,
            out BranchDropDown destinationDropDown,
            out TextBlock destinationTextBlock,
            out BadgePanel conflictsBadge)
        {
            DockPanel result = new DockPanel();
            result.HorizontalAlignment = HorizontalAlignment.Left;
            // Starts hidden; it becomes visible only through UpdateSubtitleRowVisibility once a
            // status badge or subtitle text is shown.
            result.IsVisible = false;
            result.Margin = new Thickness(0, 3, 0, 0);

            mergeRequestStatusBadge = new BadgePanel
            {
                Margin = new Thickness(8, 0, 0, 0),
                Padding = new Thickness(5, 3),
                VerticalAlignment = VerticalAlignment.Center,
                IsVisible = false
            };

            subtitleText = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlockAutoTooltip();
            subtitleText.Margin = new Thickness(5, 0, 0, 0);
            subtitleText.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Small);
            subtitleText.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Disabled);
            subtitleText.TextTrimming = TextTrimming.CharacterEllipsis;
            subtitleText.VerticalAlignment = VerticalAlignment.Center;
            subtitleText.IsVisible = false;

            // Choosing a branch sends its id to the operations object, which receives only the id
            // and not the BranchInfo itself.
            destinationDropDown = new BranchDropDown(
                mRepSpec,
                delegate(BranchInfo branch) { mOperations.UpdateMergeDestinationBranch(branch.Id); });
            destinationDropDown.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Small);
            // The chained assignment fixes the dropdown's height at 24, and MaxWidth caps it at
            // 250 so long branch names cannot widen the row without limit.
            destinationDropDown.MinHeight = destinationDropDown.MaxHeight = 24;
            destinationDropDown.MaxWidth = 250;
            destinationDropDown.Padding = new Thickness(8, 0);
            destinationDropDown.Margin = new Thickness(5, 0, 0, 0);
            destinationDropDown.VerticalAlignment = VerticalAlignment.Center;
            destinationDropDown.VerticalContentAlignment = VerticalAlignment.Center;
            destinationDropDown.HorizontalAlignment = HorizontalAlignment.Left;
            destinationDropDown.IsVisible = false;

            // Read-only counterpart of the dropdown, styled like the subtitle text so the row
            // reads as one line of small, dimmed text.
            destinationTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlockAutoTooltip();
            destinationTextBlock.Margin = new Thickness(3, 0, 0, 0);
            destinationTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Small);
            destinationTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Disabled);
            destinationTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            destinationTextBlock.VerticalAlignment = VerticalAlignment.Center;
            destinationTextBlock.HorizontalAlignment = HorizontalAlignment.Left;
            destinationTextBlock.IsVisible = false;

            // Starts hidden, like every control in this row.
            conflictsBadge = new BadgePanel
            {
                Margin = new Thickness(5, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                IsVisible = false
            };

            // The merge request badge is in its own group ahead of the subtitle text, and the
            // destination controls and conflicts badge follow the text.
            DockPanelExtensions.AddChildren(
                result,
                null,
                new Control[] { mergeRequestStatusBadge },
                subtitleText,
                new Control[]
                {
                    destinationDropDown,
                    destinationTextBlock,
                    conflictsBadge
                },
                null);

            return result;
        }

        /// <summary>
        /// One instance registers handlers in BuildTitleRow and removes them in Dispose; keeping
        /// them on the same object lets Dispose find what it must unset.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        /// <summary>
        /// Each control field below is assigned once, through the out parameters of BuildComponents
        /// during construction.
        /// </summary>
        readonly Panel mSubtitleRow;
        readonly BadgePanel mMergeRequestStatusBadge;
        readonly TextBlock mSubtitleText;
        readonly BranchDropDown mDestinationDropDown;
        readonly TextBlock mDestinationTextBlock;
        readonly BadgePanel mConflictsBadge;
        readonly TextBlock mTitleEntry;
        readonly TextBox mEditableTitle;
        readonly Image mBuildStatusIcon;
        readonly Button mEditButton;
        readonly Button mSaveButton;
        readonly Button mCancelButton;
        readonly BadgePanel mReviewStatusBadge;
        readonly RepositorySpec mRepSpec;
        /// <summary>
        /// Needed after construction because SetTitleReadOnly copies the committed title into this
        /// window's Title.
        /// </summary>
        readonly Window mParentWindow;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly TitlePanelOperations mOperations;
    }
}
