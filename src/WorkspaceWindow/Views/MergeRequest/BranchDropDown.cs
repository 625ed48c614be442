/*
 * A drop-down button that shows the selected branch name and opens a flyout holding a branch list
 * panel. Callers set it up with SetForSource or SetForDestination; each passes data to the panel
 * and picks an initial branch without raising the selection callback. When the user picks a
 * branch, the panel calls SelectBranch back. That stores the branch, updates the text, hides the
 * flyout and then notifies the owner. The label is re-trimmed whenever the name changes and on
 * every layout update of its text block, so it follows width changes. Dispose unhooks that layout
 * handler and disposes the panel.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia;

using Codice.CM.Common;
using PlasticGui;

using AppUiFramework.Controls;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.BranchPopup;

using DropDownButton = AppUiFramework.Controls.DropDownButton;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest
{
    internal class BranchDropDown : DropDownButton,
        IDisposable,
        BranchesListPopupPanel.IOperations
    {
        /// <summary>
        /// Null until a SetFor call runs, and again after SetForDestination gets an empty ancestor
        /// list.
        /// </summary>
        internal BranchInfo SelectedBranch => mSelectedBranch;

        internal BranchDropDown(
            RepositorySpec repSpec,
            Action<BranchInfo> onSelectionChanged)
        {
            mOnSelectionChanged = onSelectionChanged;

            // The readonly fields are passed as out arguments, which is only allowed inside a
            // constructor, so BuildComponents must stay called from here.
            BuildComponents(
                repSpec,
                out mContentTextBlock,
                out mPopupPanel,
                out mPopupFlyout);

            // Trimming depends on the text block's measured width, so it has to be redone after
            // each layout pass.
            mEventExceptionsCatcher.SetLayoutUpdatedEvent(
                mContentTextBlock,
                ContentTextBlock_LayoutUpdated);
        }

        internal void SetForSource(
            WorkspaceInfo wkInfo,
            BranchInfo initialBranch)
        {
            mPopupPanel.SetForSource(wkInfo);

            // initialBranch must not be null, because its Name is read right after.
            mSelectedBranch = initialBranch;

            SetBranchName(initialBranch.Name);
        }

        internal void SetForDestination(
            long sourceBranchId,
            List<BranchInfo> ancestors,
            long initialSelectedBranchId)
        {
            mPopupPanel.SetForDestination(
                sourceBranchId,
                ancestors);

            // With no ancestors there is nothing to choose, so both the selection and the label
            // are cleared.
            if (ancestors.Count == 0)
            {
                mSelectedBranch = null;
                SetBranchName(string.Empty);
                return;
            }

            // If the requested id is not in the list, the first ancestor is used. For example, id
            // 7 with ancestors [3, 5] selects branch 3.
            BranchInfo selectedBranch = FindBranchById(ancestors, initialSelectedBranchId)
                ?? ancestors[0];

            mSelectedBranch = selectedBranch;

            SetBranchName(selectedBranch.Name);
        }

        public void Dispose()
        {
            mEventExceptionsCatcher.UnsetLayoutUpdatedEvent(
                mContentTextBlock,
                ContentTextBlock_LayoutUpdated);

            mPopupPanel.Dispose();
        }

        void BranchesListPopupPanel.IOperations.SelectBranch(
            BranchInfo branchInfo)
        {
            mSelectedBranch = branchInfo;

            SetBranchName(branchInfo.Name);

            // The flyout is hidden before the owner is notified, so the callback runs with the
            // popup already closed.
            mPopupFlyout.Hide();

            mOnSelectionChanged(branchInfo);
        }

        void SetBranchName(string branchName)
        {
            mFullBranchName = branchName;
            ApplyPathTrimming();
        }

        void ContentTextBlock_LayoutUpdated(object? sender, EventArgs e)
        {
            ApplyPathTrimming();
        }

        void ApplyPathTrimming()
        {
            // With an empty name, both the text and any stale tooltip are cleared.
            if (string.IsNullOrEmpty(mFullBranchName))
            {
                mContentTextBlock.Text = string.Empty;
                ToolTip.SetTip(this, null);
                return;
            }

            double availableWidth = mContentTextBlock.Bounds.Width;

            // Before the first layout the width is 0, so the full name is shown untrimmed. The
            // next LayoutUpdated then trims it to the real width.
            if (availableWidth <= 0)
            {
                mContentTextBlock.Text = mFullBranchName;
                ToolTip.SetTip(this, null);
                return;
            }

            bool wasTrimmed = false;
            // Text is measured with the content text block, so the result fits its font.
            // wasTrimmed tells whether the name had to be shortened.
            string trimmed = PathTrimming.TruncatePath(
                mFullBranchName,
                (float)availableWidth,
                new CalcTextSize(mContentTextBlock),
                ref wasTrimmed);

            mContentTextBlock.Text = trimmed;
            // The full name appears as a tooltip only when the visible text was shortened.
            ToolTip.SetTip(this, wasTrimmed ? mFullBranchName : null);
        }

        protected override void OnClick()
        {
            base.OnClick();

            // The list is refreshed on every click, so each opening shows current data.
            mPopupPanel.Refresh();
        }

        protected override void OnFlyoutClosed()
        {
            base.OnFlyoutClosed();

            // Clearing the filter on close means the next opening starts with the full list.
            mPopupPanel.ClearFilter();
        }

        void BuildComponents(
            RepositorySpec repSpec,
            out TextBlock contentTextBlock,
            out BranchesListPopupPanel popupPanel,
            out ScrollLessFlyout popupFlyout)
        {
            Classes.Add("dropDown");

            // Stretching lets the text block take the button's full width, which is the width that
            // trimming reads.
            HorizontalContentAlignment = HorizontalAlignment.Stretch;

            contentTextBlock = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                TextAlignment = TextAlignment.Left
            };

            Content = contentTextBlock;

            popupPanel = new BranchesListPopupPanel(
                this,
                repSpec);

            popupFlyout = new ScrollLessFlyout();

            popupFlyout.CornerRadius = new CornerRadius(0);
            popupFlyout.Content = popupPanel;
            popupFlyout.Placement = PlacementMode.BottomEdgeAlignedLeft;
            Flyout = popupFlyout;
        }

        /// <summary>
        /// Linear search that returns the first branch with a matching Id, or null when none
        /// matches.
        /// </summary>
        static BranchInfo FindBranchById(List<BranchInfo> branches, long id)
        {
            foreach (BranchInfo branch in branches)
            {
                if (branch.Id == id)
                    return branch;
            }

            return null;
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();

        BranchInfo mSelectedBranch;
        /// <summary>
        /// Starts empty, so trimming before any SetFor call shows a blank label.
        /// </summary>
        string mFullBranchName = string.Empty;

        readonly TextBlock mContentTextBlock;
        readonly Action<BranchInfo> mOnSelectionChanged;

        readonly BranchesListPopupPanel mPopupPanel;
        readonly ScrollLessFlyout mPopupFlyout;
    }
}
