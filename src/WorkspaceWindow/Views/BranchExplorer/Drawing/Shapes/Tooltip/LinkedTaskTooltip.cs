/*
 * Builds a themed, bordered tooltip for a task linked to a branch, with an avatar, the task id and
 * branch name as link-styled buttons, a status, an assignment line, a selectable title and a
 * read-only scrolling description. The constructor builds every control once. SetInfo then fills
 * them and stores the branch, task id and issue-tracker extension that the two click handlers read
 * later. Clicking the branch asks an ILaunchDiff parent to open a branch diff, and clicking the id
 * asks the extension to open the task. Dispose detaches both handlers through the same
 * EventExceptionsCatcher that attached them.
 */
using System;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.IssueTracker;
using Codice.CM.Common;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes.Tooltip
{
    internal class LinkedTaskTooltip : Border
    {
        internal TextBlock Id { get { return mId; } }
        internal TextBlock Status { get { return mStatus; } }
        internal TextBox Title { get { return mTitle; } }
        internal TextBlock Branch { get { return mBranch; } }
        internal TextBox Description { get { return mDescription; } }
        internal TextBlock Details { get { return mDetails; } }
        internal Button BranchDiffLink { get { return mBranchDiffLink; } }
        internal Button IdLink { get { return mIdLink; } }
        internal Panel TaskInfoPanel { get { return mTaskInfoPanel; } }

        /// <summary>
        /// Implemented by a control that hosts this tooltip; the branch link click looks it up
        /// among this tooltip's parents, so the tooltip keeps no reference to it.
        /// </summary>
        internal interface ILaunchDiff
        {
            void LaunchBranchDiff(BranchInfo branchInfo);
        }

        internal LinkedTaskTooltip()
        {
            BuildComponents();
        }

        /// <summary>
        /// Must run before either link is clicked, since both handlers read the fields set here.
        /// The owner argument is a fallback: when the task has no owner of its own, it becomes the
        /// avatar name and is shown as the creator. plasticTask and branchInfo are dereferenced
        /// directly, while a null issueTrackerExtension only makes id clicks do nothing.
        /// </summary>
        internal void SetInfo(
            PlasticTask plasticTask,
            BranchInfo branchInfo,
            string owner,
            IPlasticIssueTrackerExtension issueTrackerExtension)
        {
            mIssueTrackerExtension = issueTrackerExtension;
            mBranchInfo = branchInfo;
            mBranch.Text = branchInfo.BranchName;
            mTaskId = plasticTask.Id;
            mAvatarImage.UserName = GetUserName(plasticTask, owner);
            mId.Text = plasticTask.Id;
            mDetails.Text = GetDetailsText(plasticTask, owner);
            // Details and status end in an ellipsis when too long, so their full text is also set
            // as the hover tip.
            ToolTip.SetTip(mDetails, mDetails.Text);
            mStatus.Text = plasticTask.Status;
            ToolTip.SetTip(mStatus, mStatus.Text);
            mTitle.Text = plasticTask.Title;

            mDescription.Text = plasticTask.Description
                ?.Replace("\r\n", "\n")
                .Replace("\n\n", "\n")
                .Replace('\u00A0', ' ')
                .Trim(' ', '\n');
        }

        /// <summary>
        /// This is a plain method and no interface requires it, so the owner must call it
        /// explicitly to release the click handlers attached in BuildInfoGrid.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mBranchDiffLink, BranchDiffLinkLabel_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mIdLink, IdLink_Click);
        }

        void BranchDiffLinkLabel_Click(object sender, RoutedEventArgs e)
        {
            // The launcher is resolved at click time, so the tooltip must already be in the visual
            // tree under an ILaunchDiff parent when the branch is clicked.
            ILaunchDiff launchDiff = VisualTreeFinder.FindParent<ILaunchDiff>(this);
            launchDiff.LaunchBranchDiff(mBranchInfo);
        }

        void IdLink_Click(object sender, RoutedEventArgs e)
        {
            // If SetInfo received no extension, there is nowhere to open the task and the click is
            // ignored.
            if (mIssueTrackerExtension == null)
                return;

            mIssueTrackerExtension.OpenTaskExternally(mTaskId);
        }

        /// <summary>
        /// Styles the border itself from theme values. It caps the width at 450, so long titles
        /// wrap and trimmed fields use ellipses instead of widening the tooltip.
        /// </summary>
        void BuildComponents()
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Tooltip);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.TooltipBorder);
            BorderThickness = new Thickness(1);
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Tooltip);
            BoxShadow = ThemeBoxShadows.GetBoxShadows(ThemeBoxShadows.Name.Tooltip);
            Margin = ThemeMargins.GetMargin(ThemeMargins.Name.Tooltip);

            MaxWidth = 450;

            mTaskInfoPanel = BuildTaskInfoPanel();
            Child = mTaskInfoPanel;
        }

        Panel BuildTaskInfoPanel()
        {
            StackPanel panel = new StackPanel();

            panel.Children.Add(BuildHeaderArea());
            panel.Children.Add(BuildTitleAndDescriptionArea());

            panel.Margin = ControlBuilder.Margin.DefaultTop * 2;
            return panel;
        }

        /// <summary>
        /// Puts the 42x42 avatar next to the info grid. mAvatarImage is kept in a field so that
        /// SetInfo can set its user name later.
        /// </summary>
        Panel BuildHeaderArea()
        {
            mAvatarImage = new AvatarImage
            {
                Width = 42,
                Height = 42
            };

            DockPanel dockPanel = new DockPanel
            {
                Margin = ControlBuilder.Margin.DefaultHorizontal * 2
            };

            dockPanel.AddChildren(
                null,
                mAvatarImage,
                BuildInfoGrid(),
                null,
                null,
                DockPanelChildrenOrder.Default);

            return dockPanel;
        }

        /// <summary>
        /// Lays out a 3x3 grid. The star-sized column 0 holds the id link in row 0 and the details
        /// text in row 2. The auto-sized column 2 holds the branch link in row 0 and the status
        /// panel in row 2. The 15 px column and the 3 px row stay empty as spacers.
        /// </summary>
        Grid BuildInfoGrid()
        {
            mBranch = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            mBranch.FontWeight = FontWeight.SemiBold;
            mBranch.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Link);
            mBranch.TextTrimming = TextTrimming.CharacterEllipsis;
            mBranch.VerticalAlignment = VerticalAlignment.Center;
            mBranch.HorizontalAlignment = HorizontalAlignment.Left;
            // The 150 cap makes long branch names end in an ellipsis, so they do not squeeze the
            // star-sized column that holds the id and details.
            mBranch.MaxWidth = 150;

            mBranchDiffLink = new Button { Content = mBranch };
            ControlBuilder.Buttons.SetLinkLabelStyle(mBranchDiffLink);
            mBranchDiffLink.HorizontalAlignment = HorizontalAlignment.Left;
            // Attach and detach must both go through mEventExceptionsCatcher with the same
            // handler, or Dispose cannot remove the handler.
            mEventExceptionsCatcher.SetClickEvent(mBranchDiffLink, BranchDiffLinkLabel_Click);

            mId = ControlBuilder.TextBlocks.CreateTextBlock();
            mId.FontWeight = FontWeight.SemiBold;
            mId.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Link);
            mId.Margin = new Thickness(
                0,
                1,
                0,
                0);

            mIdLink = new Button { Content = mId };
            mIdLink.HorizontalAlignment = HorizontalAlignment.Left;
            ControlBuilder.Buttons.SetLinkLabelStyle(mIdLink);
            mEventExceptionsCatcher.SetClickEvent(mIdLink, IdLink_Click);

            // A fixed localized caption placed before mStatus in the status panel; SetInfo never
            // changes it.
            mStatusLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.TaskStatusChangeLabel));

            mStatusLabel.FontWeight = FontWeight.Normal;
            mStatusLabel.Margin = ControlBuilder.Margin.DefaultRight;

            mStatus = ControlBuilder.TextBlocks.CreateLabelTextBlock(string.Empty);
            mStatus.TextTrimming = TextTrimming.CharacterEllipsis;
            mStatus.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.MenuItemInput);
            mStatus.Margin = new Thickness(
                0,
                1,
                0,
                0);

            mDetails = ControlBuilder.TextBlocks.CreateLabelTextBlock(string.Empty);
            mDetails.Margin = new Thickness(
                0,
                1,
                0,
                0);

            mDetails.TextTrimming = TextTrimming.CharacterEllipsis;
            mDetails.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.MenuItemInput);

            Grid infoGrid = new Grid();

            infoGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition(15, GridUnitType.Pixel));
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));

            infoGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
            infoGrid.RowDefinitions.Add(new RowDefinition(3, GridUnitType.Pixel));
            infoGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            DockPanel statusPanel = new DockPanel();

            statusPanel.AddChildren(
                null,
                mStatusLabel,
                mStatus,
                null,
                null,
                DockPanelChildrenOrder.Default);

            Grid.SetRow(mIdLink, 0);
            Grid.SetRow(mBranchDiffLink, 0);
            Grid.SetRow(mDetails, 2);
            Grid.SetRow(statusPanel, 2);

            Grid.SetColumn(mIdLink, 0);
            Grid.SetColumn(mDetails, 0);
            Grid.SetColumn(mBranchDiffLink, 2);
            Grid.SetColumn(statusPanel, 2);

            infoGrid.Children.Add(mIdLink);
            infoGrid.Children.Add(mDetails);
            infoGrid.Children.Add(mBranchDiffLink);
            infoGrid.Children.Add(statusPanel);

            infoGrid.VerticalAlignment = VerticalAlignment.Center;
            infoGrid.Margin = ControlBuilder.Margin.DefaultLeft;

            return infoGrid;
        }

        Panel BuildTitleAndDescriptionArea()
        {
            // The title is a selectable label that wraps, so long titles stay inside the 450
            // maximum width.
            mTitle = ControlBuilder.TextBoxes.CreateSelectableLabel();
            mTitle.FontWeight = FontWeight.SemiBold;
            mTitle.VerticalContentAlignment = VerticalAlignment.Center;
            mTitle.Margin = ControlBuilder.Margin.DefaultHorizontal * 2;
            mTitle.TextWrapping = TextWrapping.Wrap;

            // A borderless, read-only multiline box capped at 150 high; a vertical scroll bar
            // shows only when the text overflows. Its margin is zeroed, so the padding supplies
            // the side and bottom spacing.
            mDescription = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            mDescription.IsReadOnly = true;
            mDescription.BorderThickness = new Thickness(0);
            mDescription.MinHeight = 0;
            mDescription.MaxHeight = 150;
            mDescription.Margin = new Thickness();
            mDescription.Padding = new Thickness(15, 0, 15, 15);
            mDescription.SetValue(
                ScrollViewer.VerticalScrollBarVisibilityProperty,
                ScrollBarVisibility.Auto);

            StackPanel panel = new StackPanel();

            panel.Children.Add(mTitle);
            panel.Children.Add(mDescription);
            return panel;
        }

        /// <summary>
        /// Uses the task's owner and falls back to the given owner when that is null or empty. This
        /// is the same test GetDetailsText uses, so the avatar and the text always agree.
        /// </summary>
        static string GetUserName(PlasticTask plasticTask, string owner)
        {
            return string.IsNullOrEmpty(plasticTask.Owner) ?
                owner : plasticTask.Owner;
        }

        /// <summary>
        /// With no task owner, the message names the fallback owner as creator of an unassigned
        /// task; otherwise it names the task's owner as assignee.
        /// </summary>
        static string GetDetailsText(PlasticTask plasticTask, string owner)
        {
            if (string.IsNullOrEmpty(plasticTask.Owner))
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.TaskUnAssignedWithCreatorMessage,
                    owner);

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.TaskAssignedToMessage,
                plasticTask.Owner);
        }

        Panel mTaskInfoPanel;
        AvatarImage mAvatarImage;
        TextBlock mId;
        TextBlock mStatusLabel;
        TextBlock mStatus;
        TextBox mTitle;
        TextBlock mDetails;
        TextBlock mBranch;
        TextBox mDescription;
        Button mBranchDiffLink;
        Button mIdLink;

        /// <summary>
        /// Stored by SetInfo only so the click handlers can act on them later.
        /// </summary>
        string mTaskId;
        BranchInfo mBranchInfo;
        IPlasticIssueTrackerExtension mIssueTrackerExtension;

        /// <summary>
        /// A single instance lives as long as the tooltip, so Dispose detaches through the same
        /// object that attached the handlers.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
