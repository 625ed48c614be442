/*
 * Drives the top-bar button that names the workspace's current branch, label, changeset or
 * repository and opens a branch list in a flyout. SetLoading disables it and shows a loading text,
 * and SetData re-enables it and fills in the short spec, the full spec for tooltip and copy, and
 * the type icon. SetData also forwards the working object to the popup panel. SetComment fills the
 * second line. The IUpdatePendingChanges callbacks only flip a flag and rebuild the icon from the
 * stored object type. Opening the flyout refreshes the list, and closing it clears the filter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;
using Codice.Client.Common;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Theme;
using DropDownButton = AppUiFramework.Controls.DropDownButton;

using PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList;

using PlasticGui.WorkspaceWindow.CheckPendingChanges;

namespace PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo
{
    internal class WorkingObjectInfoButton :
        DropDownButton,
        IUpdatePendingChanges
    {
        internal BranchesListPopupPanel BranchesListPopupPanel { get { return mBranchesListPopupPanel; } }
        internal TextBlock ObjectTextBlock { get { return mObjectNameTextBlock; } }

        internal WorkingObjectInfoButton(BranchesListPopupPanel.IOperations branchesListOperations)
        {
            BuildComponents(branchesListOperations);
        }

        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mBranchesListPopupPanel.SetWorkspace(wkInfo);
        }

        /// <summary>
        /// Disabling prevents opening the branch list while the working object is unknown.
        /// </summary>
        internal void SetLoading()
        {
            IsEnabled = false;
            mObjectNameTextBlock.Text = mDescriptionTextBlock.Text =
                PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.LoadingLabel);
            // Removes the full-spec tooltip so a stale spec is not shown while loading.
            ToolTip.SetTip(mObjectNameTextBlock, null);
        }

        internal void SetData(
            string objectType,
            string objectName,
            string repository,
            string server)
        {
            IsEnabled = true;

            string serverDisplayName = ResolveServer.ToDisplayString(server);

            // The visible text uses shortened object and server names, but the repository is never
            // shortened; MaxWidth and ellipsis trimming handle any remaining overflow.
            mObjectNameTextBlock.Text = string.Format(
                "{0}@{1}@{2}",
                PlasticGui.GetShorten.ObjectName(objectName, objectType),
                repository,
                PlasticGui.GetShorten.ServerName(serverDisplayName));

            // Holds the unshortened spec, such as "/main@myrepo@localhost:8087" for branch
            // "/main", repository "myrepo" and that display server, which is what gets copied and
            // shown in the tooltip.
            mFullObjectSpec = string.Format("{0}@{1}@{2}",
               objectName, repository, serverDisplayName);

            mCopyToClipboardButton.SetTextToCopy(mFullObjectSpec);
            ToolTip.SetTip(mObjectNameTextBlock, mFullObjectSpec);

            // Kept so the pending-changes callbacks can rebuild the icon without another SetData
            // call.
            mObjectType = objectType;
            mImage.Source = GetImage(objectType, mbShowPendingChanges);
            // The icon is made visible even when GetImage returns null for an unrecognised type,
            // which leaves an empty slot.
            mImage.IsVisible = true;

            // Keeps a loading text on the second line until SetComment supplies a comment.
            if (string.IsNullOrEmpty(mDescriptionTextBlock.Text))
            {
                mDescriptionTextBlock.Text =
                    PlasticGui.PlasticLocalization.GetString(
                        PlasticGui.PlasticLocalization.Name.LoadingLabel);
            }

            mBranchesListPopupPanel.UpdateWorkingBranch(
                objectType, objectName, repository, server);
        }

        internal void SetComment(string comment, bool bFailed)
        {
            // An empty comment or a failed lookup is shown in italics. An empty comment is
            // replaced by the localized loading-branch text, while a failed one still shows the
            // given comment.
            bool bIsWarning = string.IsNullOrEmpty(comment) || bFailed;

            mDescriptionTextBlock.Text = string.IsNullOrEmpty(comment) ?
                PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.WorkspaceStatusInfoLoadingBranch) :
                comment;

            mDescriptionTextBlock.FontStyle = bIsWarning ?
                FontStyle.Italic : FontStyle.Normal;
        }

        internal void HideFlyout()
        {
            mFilterFlyout.Hide();
        }

        internal void Dispose()
        {
            mCopyToClipboardButton.Dispose();
            mBranchesListPopupPanel.Dispose();
        }

        protected override void OnClick()
        {
            // The base call runs before Refresh.
            base.OnClick();

            // Reloads the branch list each time the button is clicked.
            mBranchesListPopupPanel.Refresh();
        }

        protected override void OnFlyoutClosed()
        {
            base.OnFlyoutClosed();

            // Resets the filter so the next opening starts with the full list.
            mBranchesListPopupPanel.ClearFilter();
        }

        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            // The control template must supply a Panel named PART_RightArrowShape; the arrow shape
            // is added into it here, after the template is applied.
            Panel panel = e.NameScope.Get<Panel>("PART_RightArrowShape");

            mRightArrowShapeContentControl = new RightArrowShapeContentControl();

            panel.Children.Add(mRightArrowShapeContentControl);
        }

        void IUpdatePendingChanges.Show(
            WorkspaceInfo wkInfo,
            PlasticGui.WorkspaceWindow.PendingChangesStatus pendingChangesStatus)
        {
            // Only the flag and icon change; the workspace and status arguments are not used.
            mbShowPendingChanges = true;

            mImage.Source = GetImage(mObjectType, mbShowPendingChanges);
        }

        void IUpdatePendingChanges.Hide(WorkspaceInfo wkInfo)
        {
            mbShowPendingChanges = false;

            mImage.Source = GetImage(mObjectType, mbShowPendingChanges);
        }

        void BuildComponents(BranchesListPopupPanel.IOperations branchesListOperations)
        {
            Classes.Add("switchWorkspace");
            Classes.Add("dropDown");
            // Shows the button as checked while its flyout is open.
            PseudoClassToSetWhenMenuIsOpened = ":checked";

            Background = Brushes.Transparent;

            VerticalAlignment = VerticalAlignment.Center;

            StackPanel stackPanel = new StackPanel();
            stackPanel.MaxWidth = MAX_WIDTH;
            stackPanel.VerticalAlignment = VerticalAlignment.Center;
            stackPanel.Orientation = Orientation.Vertical;

            DockPanel topPanel = new DockPanel();

            // Hidden until SetData supplies an object type, so no empty icon space appears during
            // loading.
            mImage = Images.CreateImage(null);
            mImage.IsVisible = false;
            mImage.Margin = new Thickness(0f, 0f, 5f, 0f);
            mImage.Width = ICON_SIZE;
            mImage.Height = ICON_SIZE;

            mObjectNameTextBlock = TextBlocks.CreateTextBlock();
            mObjectNameTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            mObjectNameTextBlock.FontWeight = FontWeight.SemiBold;
            mObjectNameTextBlock.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.TextPrimary);

            mCopyToClipboardButton = new CopyToClipboardButton(this);

            mDescriptionTextBlock = TextBlocks.CreateTextBlockAutoTooltip();
            mDescriptionTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            mDescriptionTextBlock.Margin = new Thickness(0f, 3f, 0f, 0f);
            TextBlocks.AddDescriptionClass(mDescriptionTextBlock);
            mDescriptionTextBlock.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.TextSecondary);

            DockPanel secondLinePanel = new DockPanel();
            secondLinePanel.AddChildren(
                null,
                null,
                mObjectNameTextBlock,
                mCopyToClipboardButton,
                null);

            topPanel.AddChildren(
                null,
                mImage,
                secondLinePanel,
                null,
                null);

            stackPanel.Children.Add(topPanel);
            stackPanel.Children.Add(mDescriptionTextBlock);

            // Created once and reused for every opening; SetData and SetWorkspace update it in
            // place.
            mBranchesListPopupPanel = new PlasticAvalonia.WorkspaceWindow.Topbar.
                WorkingObjectInfo.BranchesList.BranchesListPopupPanel(
                    branchesListOperations);

            // Square corners, placed under the button and aligned to its left edge.
            mFilterFlyout = new ScrollLessFlyout();
            mFilterFlyout.CornerRadius = new CornerRadius(0f);
            mFilterFlyout.Content = mBranchesListPopupPanel;
            mFilterFlyout.Placement = Avalonia.Controls.PlacementMode.BottomEdgeAlignedLeft;

            Content = stackPanel;
            Flyout = mFilterFlyout;
        }

        /// <summary>
        /// Returns null when the type is not recognised; otherwise adds the pending-changes overlay
        /// only when the flag is set.
        /// </summary>
        static IImage GetImage(
            string objectType,
            bool showPendingChanges)
        {
            IImage result = GetImage(objectType);

            if (result == null)
                return null;

            return !showPendingChanges ?
                result :
                PlasticImages.GetPendingChangesOverlayIcon(result);
        }

        /// <summary>
        /// Compares against localized type names, so objectType must be the localized string for
        /// label, branch, changeset or repository. Any other text, including null, yields no image.
        /// </summary>
        static IImage GetImage(string objectType)
        {
            if (objectType == PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.LabelObjectTypeLabel))
            {
                return PlasticImages.GetImage(
                    PlasticImages.Name.Label,
                    ThemeBrushes.Name.TextPrimary);
            }

            if (objectType == PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.LabelObjectTypeBranch))
            {
                return PlasticImages.GetImage(
                    PlasticImages.Name.Branch,
                    ThemeBrushes.Name.TextPrimary);
            }

            if (objectType == PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.LabelObjectTypeChangeset))
            {
                return PlasticImages.GetImage(
                    PlasticImages.Name.Changeset,
                    ThemeBrushes.Name.TextPrimary);
            }

            if (objectType == PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.LabelObjectTypeRepository))
            {
                return PlasticImages.GetImage(
                    PlasticImages.Name.Repository,
                    ThemeBrushes.Name.TextPrimary);
            }

            return null;
        }

        const double MAX_WIDTH = 450f;
        const double ICON_SIZE = 12f;

        Image mImage;
        TextBlock mObjectNameTextBlock;
        TextBlock mDescriptionTextBlock;

        CopyToClipboardButton mCopyToClipboardButton;

        RightArrowShapeContentControl mRightArrowShapeContentControl;
        ScrollLessFlyout mFilterFlyout;

        BranchesListPopupPanel mBranchesListPopupPanel;

        /// <summary>
        /// Set by the IUpdatePendingChanges callbacks and read by SetData, so the overlay survives
        /// a change of working object.
        /// </summary>
        bool mbShowPendingChanges;
        string mObjectType;
        string mFullObjectSpec;
    }
}
