/*
 * A bordered control that shows a Branch Explorer shape's details: the owner's avatar, a kind
 * label with the object name, a branch name for changesets, a created-by line and a read-only
 * comment. The controls are built once in the constructor, and SetInfo refills them from a
 * ShapeTooltipInfo, keeping the branch and changeset id for later clicks. The object and branch
 * names sit inside link-styled buttons. Clicking one finds the nearest visual ancestor that
 * implements ILaunchDiff and asks it to open a branch or changeset diff. Dispose removes the two
 * click handlers.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Theme;
using AppUiFramework.Exceptions;
using AppUiFramework.Controls;
using PlasticGui;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

using Codice.CM.Common;

using PlasticLocalization = PlasticGui.PlasticLocalization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes.Tooltip
{
    internal class ShapeTooltip : Border
    {
        internal Button ObjectLink { get { return mObjectDiffLink; } }
        internal Button BranchLink { get { return mBranchDiffLink; } }
        internal TextBlock ObjectLabel { get { return mObjectLabel; } }
        internal TextBlock Object { get { return mObject; } }
        internal TextBlock BranchLabel { get { return mBranchLabel; } }
        internal TextBlock Branch { get { return mBranch; } }
        internal TextBlock Details { get { return mDetails; } }
        internal TextBox Comments { get { return mComments; } }

        internal ShapeTooltip()
        {
            BuildComponents();
        }

        /// <summary>
        /// SetInfo can be called many times; each call overwrites every displayed field and the
        /// stored branch and changeset id.
        /// </summary>
        internal void SetInfo(ShapeTooltipInfo tooltipInfo)
        {
            mBranchInfo = tooltipInfo.BranchInfo;
            mChangesetId = tooltipInfo.ChangesetId;
            // The avatar is chosen by the owner's user name.
            mAvatarImage.UserName = tooltipInfo.Owner;

            UpdateObjectFields(tooltipInfo);

            mDetails.Text = GetDetailsText(
                tooltipInfo.ShapeType,
                tooltipInfo.Owner,
                tooltipInfo.CreationDate);

            // A null or empty comment is replaced by a localized placeholder, so the box is never
            // left blank.
            mComments.Text = string.IsNullOrEmpty(tooltipInfo.Comment) ?
                PlasticLocalization.GetString(PlasticLocalization.Name.CommentEmpty) :
                tooltipInfo.Comment;
        }

        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mObjectDiffLink,
                ObjectDiffLinkLabel_Click,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetClickEvent(
                mBranchDiffLink,
                BranchDiffLinkLabel_Click,
                mEventsTranslator);
        }

        void UpdateObjectFields(ShapeTooltipInfo tooltipInfo)
        {
            mObjectLabel.Text = GetObjectLabel(tooltipInfo.ShapeType);
            mObjectLabel.FontWeight = FontWeight.SemiBold;
            mObject.Text = tooltipInfo.ObjectName;

            // The branch part of the header shows only for changesets; for other shapes the object
            // name already identifies the item.
            mBranchLabel.IsVisible = tooltipInfo.ShapeType == ShapeType.Changeset;
            mBranch.IsVisible = tooltipInfo.ShapeType == ShapeType.Changeset;

            // BranchInfo is read only when the branch is shown, so non-changeset info is not
            // required to have a BranchInfo.
            if (mBranch.IsVisible)
                mBranch.Text = tooltipInfo.BranchInfo.BranchName;
        }

        void BranchDiffLinkLabel_Click(object sender, RoutedEventArgs e)
        {
            // The diff is run by the nearest ancestor implementing ILaunchDiff, so the tooltip
            // must sit in a visual tree under such a host.
            var launchDiff = VisualTreeFinder.FindParent<ILaunchDiff>(this);

            launchDiff.LaunchBranchDiff(mBranchInfo);
        }

        void ObjectDiffLinkLabel_Click(
            object sender,
            RoutedEventArgs e)
        {
            ILaunchDiff launchDiff = VisualTreeFinder.FindParent<ILaunchDiff>(this);

            // A changeset id other than -1 opens that changeset's diff, for example 57 opens
            // changeset 57; -1 falls back to the branch diff.
            if (mChangesetId != -1)
            {
                launchDiff.LaunchChangesetDiff(mChangesetId);
                return;
            }

            launchDiff.LaunchBranchDiff(mBranchInfo);
        }

        void BuildComponents()
        {
            // Applies border, background, rounded corners, shadow and margin from the theme.
            Padding = new Thickness(1);
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.BackgroundColor);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderColor);
            BorderThickness = new Thickness(1);
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Full);
            BoxShadow = ThemeBoxShadows.GetBoxShadows(ThemeBoxShadows.Name.Smallest);
            Margin = ThemeMargins.GetMargin(ThemeMargins.Name.Large);

            // The header is stacked above the comment area.
            StackPanel container = new StackPanel()
            {
                Children = {
                    BuildHeaderArea(),
                    BuildCommentArea()
                },
                Margin = new Thickness(5, 5, 0, 0)
            };

            Child = container;
        }

        Panel BuildHeaderArea()
        {
            // The avatar is a fixed 42 by 42 square.
            const double AVATAR_SIZE = 42;
            mAvatarImage = new AvatarImage()
            {
                Width = AVATAR_SIZE,
                Height = AVATAR_SIZE,
            };

            mObjectLabel = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            mObject = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            mObject.FontWeight = FontWeight.SemiBold;
            mObject.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Highlight);
            mObject.Margin = new Thickness(4, 0);
            // Long object names are cut with an ellipsis at 400 units wide; branch names are cut
            // at 300.
            mObject.TextTrimming = TextTrimming.CharacterEllipsis;
            mObject.MaxWidth = 400;

            // The name is the content of a link-styled button, so clicking the name opens the
            // diff.
            mObjectDiffLink = new Button()
            {
                Content = mObject
            };
            ControlBuilder.Buttons.SetLinkLabelStyle(mObjectDiffLink);
            EventExceptionsCatcher.SetClickEvent(
                mObjectDiffLink,
                ObjectDiffLinkLabel_Click,
                mEventsTranslator);

            mBranchLabel = ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                PlasticLocalization.Name.OnBranchLabel));

            mBranchLabel.FontWeight = FontWeight.SemiBold;
            // Hidden until SetInfo receives a changeset.
            mBranchLabel.IsVisible = false;

            mBranch = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            mBranch.FontWeight = FontWeight.SemiBold;
            mBranch.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Highlight);
            mBranch.Margin = new Thickness(4, 0);
            mBranch.TextTrimming = TextTrimming.CharacterEllipsis;
            mBranch.MaxWidth = 300;

            mBranchDiffLink = new Button()
            {
                Content = mBranch
            };
            ControlBuilder.Buttons.SetLinkLabelStyle(mBranchDiffLink);
            EventExceptionsCatcher.SetClickEvent(
                mBranchDiffLink,
                BranchDiffLinkLabel_Click,
                mEventsTranslator);

            mDetails = ControlBuilder.TextBlocks.CreateLabelTextBlock(string.Empty);
            mDetails.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Normal);
            mDetails.Margin = new Thickness(0, 5, 2, 0);

            // For a changeset, the row reads object label, object link, branch label, branch link;
            // otherwise only the first two are visible.
            StackPanel horizontalPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Children = {
                    mObjectLabel,
                    mObjectDiffLink,
                    mBranchLabel,
                    mBranchDiffLink
                }
            };

            Panel headerPanel = new StackPanel()
            {
                Children = {
                    horizontalPanel,
                    mDetails
                },
                VerticalAlignment = VerticalAlignment.Center,
                Margin = ControlBuilder.Margin.DefaultLeft
            };

            StackPanel overallPanel = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Children = {
                    mAvatarImage,
                    headerPanel
                },
                Margin = ControlBuilder.Margin.DefaultAll
            };

            return overallPanel;
        }

        Panel BuildCommentArea()
        {
            // Read-only and borderless; it can grow to 150 high and 600 wide, and then scrolls
            // vertically.
            mComments = ControlBuilder.TextBoxes.CreateTextBoxMultiline(string.Empty);
            mComments.IsReadOnly = true;
            mComments.BorderThickness = new Thickness(0);
            mComments.MinHeight = 0;
            mComments.MaxHeight = 150;
            mComments.MaxWidth = 600;

            // If the application defines a TextBoxPadding resource, that padding plus a bottom
            // margin is used; otherwise the text box keeps its default padding.
            if (Application.Current.TryFindResource(
                "TextBoxPadding", out object resource) && resource != null)
            {
                mComments.Padding = (Thickness)resource + ControlBuilder.Margin.DefaultBottom;
            }

            ScrollViewer.SetVerticalScrollBarVisibility(mComments, Avalonia.Controls.Primitives.ScrollBarVisibility.Auto);

            return new Panel()
            {
                Children = { mComments }
            };
        }

        /// <summary>
        /// Branch and branch caption shapes share the same branch label; any type not listed gets
        /// an empty label.
        /// </summary>
        static string GetObjectLabel(ShapeType type)
        {
            if (type == ShapeType.Branch)
                return PlasticLocalization.GetString(PlasticLocalization.Name.BranchLabel);

            if (type == ShapeType.BranchCaption)
                return PlasticLocalization.GetString(PlasticLocalization.Name.BranchLabel);

            if (type == ShapeType.Changeset)
                return PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetLabel);

            if (type == ShapeType.Label)
                return PlasticLocalization.GetString(PlasticLocalization.Name.LabelLabel);

            return string.Empty;
        }

        /// <summary>
        /// Only changesets use the changeset wording; every other type, labels included, uses the
        /// branch wording.
        /// </summary>
        static string GetDetailsText(ShapeType type, string owner, string date)
        {
            if (type == ShapeType.Changeset)
            {
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.CreatedByChangesetTooltip, owner, date);
            }

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.CreatedByBranchTooltip, owner, date);
        }

        /// <summary>
        /// Implemented by an ancestor control that knows how to open branch and changeset diffs.
        /// </summary>
        internal interface ILaunchDiff
        {
            void LaunchBranchDiff(BranchInfo branchInfo);
            void LaunchChangesetDiff(long changesetId);
        }

        AvatarImage mAvatarImage;

        TextBlock mObjectLabel;
        TextBlock mObject;
        Button mObjectDiffLink;

        TextBlock mBranchLabel;
        TextBlock mBranch;
        Button mBranchDiffLink;

        TextBlock mDetails;
        TextBox mComments;

        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        /// <summary>
        /// Set by SetInfo and read by the click handlers, so they act on the last info shown.
        /// </summary>
        BranchInfo mBranchInfo;
        long mChangesetId;
    }
}
