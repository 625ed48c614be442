/*
 * Builds a sidebar with a vertical tab strip that switches between a conversation panel and a
 * review changes panel, and shows the chosen panel in a content area beside it. Each tab item
 * carries its panel in Tag, so a selection change just swaps that control into the content panel.
 * A collapse button toggles whether the tab labels are visible. That expanded state is read from
 * PlasticGuiConfig at construction and written back and saved on Dispose. The collapse button's
 * tooltip is placed at the last pointer position recorded over the button.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Controls.Templates;
using AppUiFramework;
using AppUiFramework.Exceptions;
using PlasticGui;

using PlasticAvalonia.Ui;

using Text = PlasticGui.PlasticLocalization.Name;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest
{
    internal class TabStripPanel : DockPanel
    {
        internal TabStrip TabStrip { get { return mTabStrip; } }
        internal Button CollapseButton { get { return mCollapseButton; } }

        /// <summary>
        /// Building through out parameters lets the constructor assign the readonly fields, which
        /// C# only allows inside a constructor.
        /// </summary>
        internal TabStripPanel(
            Conversation.ConversationPanel conversationPanel,
            ReviewChanges.ReviewChangesPanel reviewChangesPanel)
        {
            BuildComponents(
                conversationPanel, reviewChangesPanel,
                out mTabStrip,
                out mConversationItem, out mReviewChangesItem,
                out mConversationTextBlock, out mReviewChangesTextBlock,
                out mCollapseButton, out mCollapseImage, out mContentPanel);

            // The conversation panel is put in the content area directly, so it is shown before
            // any selection change fires.
            ReplaceContent(conversationPanel);

            SetExpanded(PlasticGuiConfig.Get().Configuration.MergeRequestSidebarExpanded);
        }

        /// <summary>
        /// Unregisters the three handlers added in BuildComponents, then saves the current expanded
        /// state so the next instance starts the same way.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(mTabStrip, TabStrip_SelectionChanged);
            mEventExceptionsCatcher.UnsetClickEvent(mCollapseButton, CollapseButton_Click);
            mEventExceptionsCatcher.UnsetPointerMovedEvent(mCollapseButton, CollapseButton_PointerMoved);

            PlasticGuiConfig.Get().Configuration.MergeRequestSidebarExpanded = mbIsExpanded;
            PlasticGuiConfig.Get().Save();
        }

        /// <summary>
        /// Setting SelectedItem raises SelectionChanged, so TabStrip_SelectionChanged swaps the
        /// content. The two Select methods depend on that handler being registered.
        /// </summary>
        internal void SelectConversationPanel()
        {
            mTabStrip.SelectedItem = mConversationItem;
        }

        internal void SelectReviewChangesPanel()
        {
            mTabStrip.SelectedItem = mReviewChangesItem;
        }

        /// <summary>
        /// Depends on every item being a TabStripItem whose Tag is a Control, as CreateTabStrip
        /// sets up.
        /// </summary>
        void TabStrip_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabStripItem tabStripItem = (TabStripItem)mTabStrip.SelectedItem;
            ReplaceContent((Control)tabStripItem.Tag);
        }

        void CollapseButton_Click(object sender, RoutedEventArgs e)
        {
            SetExpanded(!mbIsExpanded);
        }

        /// <summary>
        /// Records the pointer position relative to the top-level window for
        /// PlaceCollapseButtonToolTip. Nothing is recorded while the button is not attached to a
        /// window.
        /// </summary>
        void CollapseButton_PointerMoved(object sender, PointerEventArgs e)
        {
            TopLevel topLevel = TopLevel.GetTopLevel(mCollapseButton);
            if (topLevel == null)
                return;

            mLastPointerPosition = e.GetPosition(topLevel);
        }

        /// <summary>
        /// Anchors the tooltip to a 1-wide, 20-tall rectangle at the last recorded pointer point,
        /// opening from its bottom-left toward the bottom-right. The tooltip's corner therefore
        /// lands 20 units below that point. Before any pointer move, the point is (0, 0).
        /// </summary>
        void PlaceCollapseButtonToolTip(Avalonia.Controls.Primitives.PopupPositioning.CustomPopupPlacement placement)
        {
            placement.AnchorRectangle = new Rect(mLastPointerPosition, new Avalonia.Size(1, 20));
            placement.Anchor = Avalonia.Controls.Primitives.PopupPositioning.PopupAnchor.BottomLeft;
            placement.Gravity = Avalonia.Controls.Primitives.PopupPositioning.PopupGravity.BottomRight;
            placement.Offset = new Avalonia.Point();
        }

        /// <summary>
        /// Collapsing hides only the label text blocks, leaving the tab icons. The arrow icon and
        /// tooltip are swapped to describe the action the next click performs.
        /// </summary>
        void SetExpanded(bool bIsExpanded)
        {
            mbIsExpanded = bIsExpanded;
            mConversationTextBlock.IsVisible = bIsExpanded;
            mReviewChangesTextBlock.IsVisible = bIsExpanded;

            mCollapseImage.Source = AppUiFramework.PlasticImages.GetImage(bIsExpanded ?
                AppUiFramework.PlasticImages.Name.CollapseRight : AppUiFramework.PlasticImages.Name.CollapseLeft);

            ToolTip.SetTip(mCollapseButton, bIsExpanded ?
                PlasticLocalization.GetString(Text.MergeRequestCollapseTabsTooltip) :
                PlasticLocalization.GetString(Text.MergeRequestExpandTabsTooltip));
        }

        /// <summary>
        /// The content panel holds at most one child. Reselecting the panel already shown is a
        /// no-op, which avoids clearing and re-adding the same control.
        /// </summary>
        void ReplaceContent(Control panelToAdd)
        {
            if (mContentPanel.Children.Contains(panelToAdd))
                return;

            mContentPanel.Children.Clear();

            mContentPanel.Children.Add(panelToAdd);
        }

        /// <summary>
        /// The tab strip goes in the first AddChildren slot of the inner panel and the collapse
        /// button in its last slot, using DockPanelChildrenOrder.Left. The outer panel puts the
        /// inner panel and a vertical separator in its second slot and the content panel in the
        /// middle slot.
        /// </summary>
        void BuildComponents(
            Conversation.ConversationPanel conversationPanel,
            ReviewChanges.ReviewChangesPanel reviewChangesPanel,
            out TabStrip tabStrip,
            out TabStripItem conversationItem,
            out TabStripItem reviewChangesItem,
            out TextBlock conversationTextBlock,
            out TextBlock reviewChangesTextBlock,
            out Button collapseButton,
            out Image collapseImage,
            out DockPanel contentPanel)
        {
            contentPanel = new DockPanel();

            tabStrip = CreateTabStrip(
                conversationPanel, reviewChangesPanel,
                out conversationItem, out reviewChangesItem,
                out conversationTextBlock, out reviewChangesTextBlock);
            mEventExceptionsCatcher.SetSelectionChangedEvent(tabStrip, TabStrip_SelectionChanged);

            collapseButton = CreateCollapseButton(out collapseImage);
            mEventExceptionsCatcher.SetClickEvent(collapseButton, CollapseButton_Click);
            mEventExceptionsCatcher.SetPointerMovedEvent(collapseButton, CollapseButton_PointerMoved);

            // Custom placement makes Avalonia call PlaceCollapseButtonToolTip to position the
            // tooltip, instead of using a fixed placement.
            ToolTip.SetPlacement(collapseButton, PlacementMode.Custom);
            ToolTip.SetCustomPopupPlacementCallback(collapseButton, PlaceCollapseButtonToolTip);

            DockPanel subPanel = new DockPanel();
            subPanel.AddChildren(
                tabStrip, null,
                null, null,
                collapseButton, DockPanelChildrenOrder.Left);

            this.AddChildren(
                null, new Control[] {
                    subPanel,
                    ControlBuilder.Separators.CreateVerticalSeparator() },
                contentPanel, null, null);
        }

        static TabStrip CreateTabStrip(
            Conversation.ConversationPanel conversationPanel,
            ReviewChanges.ReviewChangesPanel reviewChangesPanel,
            out TabStripItem conversationItem,
            out TabStripItem reviewChangesItem,
            out TextBlock conversationTextBlock,
            out TextBlock reviewChangesTextBlock)
        {
            TabStrip tabStrip = ControlBuilder.SideBar.CreateSideBar();

            // Replaces the items panel with a vertical StackPanel so the tabs stack top to bottom.
            tabStrip.ItemsPanel = new FuncTemplate<Panel>(() => new StackPanel { Orientation = Avalonia.Layout.Orientation.Vertical });

            List<TabStripItem> items = new List<TabStripItem>();

            conversationItem = ControlBuilder.SideBar.CreateSideBarItem();
            conversationItem.Content = BuildTabStripItemContent(
                AppUiFramework.PlasticImages.Name.Conversation,
                PlasticLocalization.GetString(PlasticLocalization.Name.ReviewConversationTabTitle),
                out conversationTextBlock);
            conversationItem.Tag = conversationPanel;
            conversationItem.Cursor = Cursors.Hand;
            // Each tooltip reads as the tab title followed by its keyboard shortcut in
            // parentheses.
            string conversationHint = string.Format("{0} ({1})", 
                                         PlasticLocalization.GetString(PlasticLocalization.Name.ReviewConversationTabTitle),
                                         PlasticAvalonia.Ui.GetPlasticShortcut.ForReviewConversation.ToDisplayString());
            ToolTip.SetTip(conversationItem, conversationHint);

            reviewChangesItem = ControlBuilder.SideBar.CreateSideBarItem();
            reviewChangesItem.Content = BuildTabStripItemContent(
                AppUiFramework.PlasticImages.Name.ReviewChanges,
                PlasticLocalization.GetString(PlasticLocalization.Name.ReviewChangesTabTitle),
                out reviewChangesTextBlock);
            reviewChangesItem.Tag = reviewChangesPanel;
            reviewChangesItem.Cursor = Cursors.Hand;
            string reviewChangesHint = string.Format("{0} ({1})",
                                         PlasticLocalization.GetString(PlasticLocalization.Name.ReviewChangesTabTitle),
                                         PlasticAvalonia.Ui.GetPlasticShortcut.ForReviewChanges.ToDisplayString());
            ToolTip.SetTip(reviewChangesItem, reviewChangesHint);

            items.Add(conversationItem);
            items.Add(reviewChangesItem);

            // Assigns ItemsSource inside BeginInit/EndInit, after both items are fully configured.
            // The list order, conversation first, is the order the tabs appear.
            tabStrip.BeginInit();
            tabStrip.ItemsSource = items;
            tabStrip.EndInit();

            return tabStrip;
        }

        static Button CreateCollapseButton(out Image collapseImage)
        {
            collapseImage = new Image();
            collapseImage.Width = collapseImage.Height = ICON_SIZE;

            Button result = ControlBuilder.Buttons.CreateFlatButton();
            result.Content = collapseImage;
            result.Padding = new Thickness(5);
            result.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right;
            result.Margin = new Thickness(0, 0, 5, 10);
            result.Cursor = Cursors.Hand;

            return result;
        }

        /// <summary>
        /// Builds an icon followed by a label. The label is handed back through textBlock so
        /// SetExpanded can hide it when the sidebar is collapsed.
        /// </summary>
        static Control BuildTabStripItemContent(
            AppUiFramework.PlasticImages.Name imageName,
            string text,
            out TextBlock textBlock)
        {
            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(0, 7, 10, 7);
            panel.Orientation = Avalonia.Layout.Orientation.Horizontal;

            Image image = ControlBuilder.Images.CreateImage(
                AppUiFramework.PlasticImages.GetImage(imageName), ICON_SIZE);

            textBlock = new TextBlock();
            textBlock.Margin = new Thickness(15, 0, 5, 0);
            textBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            textBlock.Text = text;

            panel.Children.Add(image);
            panel.Children.Add(textBlock);

            return panel;
        }

        /// <summary>
        /// The current expanded state, toggled by the collapse button and persisted on Dispose.
        /// </summary>
        bool mbIsExpanded;

        Point mLastPointerPosition;

        readonly TabStrip mTabStrip;
        readonly TabStripItem mConversationItem;
        readonly TabStripItem mReviewChangesItem;
        readonly TextBlock mConversationTextBlock;
        readonly TextBlock mReviewChangesTextBlock;

        readonly Button mCollapseButton;
        readonly Image mCollapseImage;
        readonly DockPanel mContentPanel;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Shared size for the tab icons and the collapse button image.
        /// </summary>
        const double ICON_SIZE = 22;
    }
}
