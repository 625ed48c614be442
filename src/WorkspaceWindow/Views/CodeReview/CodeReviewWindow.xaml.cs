/*
 * Shows the two review tabs, Conversation and Review changes, as a side bar of icon tabs beside a
 * content area that holds one panel at a time. Each tab item carries its panel in Tag. A selection
 * change swaps the content area's single child for the tagged panel. The constructor fills the
 * content area with the conversation panel directly. Dispose unhooks the selection handler that
 * BuildComponents hooks.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;
using AppUiFramework;
using System;
using PlasticGui.WorkspaceWindow.CodeReview;
using Avalonia.Layout;
using PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation;
using PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges;
using Avalonia;
using System.Collections.Generic;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using Avalonia.Input;
using System.Linq;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview
{
    internal class TabStripPanel : DockPanel
    {
        internal TabStrip TabStrip { get { return mTabStrip; } }

        internal TabStripPanel(
            ConversationPanel conversationPanel,
            ReviewChangesPanel reviewChangesPanel)
        {
            BuildComponents(conversationPanel, reviewChangesPanel);

            // Puts the conversation panel in place directly, without going through a selection
            // change.
            ReplaceContent(conversationPanel);
        }

        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetSelectionChangedEvent(mTabStrip, TabStrip_SelectionChanged,
                mEventsTranslator);
        }

        internal void SelectConversationPanel()
        {
            mTabStrip.SelectedItem = mConversationItem;
        }

        internal void SelectReviewChangesPanel()
        {
            mTabStrip.SelectedItem = mReviewChangesItem;
        }

        /// <summary>
        /// Relies on CreateTabStrip setting each item's Tag to its panel.
        /// </summary>
        void TabStrip_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            TabStripItem selectedItem = (TabStripItem)mTabStrip.SelectedItem;
            ReplaceContent((Control)selectedItem.Tag);
        }

        /// <summary>
        /// Keeps at most one child. If the panel is already shown, it returns without clearing and
        /// re-adding it. Otherwise, for example moving from conversation to review changes, it
        /// clears the content area and adds the new panel.
        /// </summary>
        void ReplaceContent(Control panelToAdd)
        {
            if (mContentPanel.Children.Contains(panelToAdd))
                return;

            mContentPanel.Children.Clear();

            mContentPanel.Children.Add(panelToAdd);
        }

        void BuildComponents(
            ConversationPanel conversationPanel,
            ReviewChangesPanel reviewChangesPanel)
        {
            // Created before the handler is hooked, because the handler's ReplaceContent uses it.
            mContentPanel = new DockPanel();

            mTabStrip = CreateTabStrip(
                conversationPanel,
                reviewChangesPanel);

            // Hooked only after the tab strip is filled, so nothing done while filling it reaches
            // TabStrip_SelectionChanged.
            EventExceptionsCatcher.SetSelectionChangedEvent(mTabStrip, TabStrip_SelectionChanged,
                mEventsTranslator);

            this.AddChildren(
                null,
                new Control[] { mTabStrip, Separators.CreateVerticalSeparator() },
                mContentPanel);
        }

        TabStrip CreateTabStrip(
            ConversationPanel conversationPanel,
            ReviewChangesPanel reviewChangesPanel)
        {
            TabStrip result = AppUiFramework.ControlBuilder.SideBar.CreateSideBar();

            // Stacks the tab items vertically.
            result.ItemsPanel = new FuncTemplate<Panel?>(() => new StackPanel
            {
                Orientation = Orientation.Vertical
            });

            List<TabStripItem> tabItems = new List<TabStripItem>();

            mConversationItem = AppUiFramework.ControlBuilder.SideBar.CreateSideBarItem();
            mConversationItem.Content = BuildTabStripItemContent(PlasticImages.Name.CodeReviewConversation);
            mConversationItem.Tag = conversationPanel;
            mConversationItem.Cursor = Cursors.Hand;
            // The tooltip is the localized tab name followed by its shortcut in parentheses, the
            // same shortcut CodeReviewWindow.OnKeyDown listens for.
            string conversationTabTooltip = string.Format(
                "{0} ({1})",
                PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.ReviewConversation),
                PlasticAvalonia.Ui.GetPlasticShortcut.ForReviewConversation.ToDisplayString());

            ToolTip.SetTip(mConversationItem, conversationTabTooltip);

            mReviewChangesItem = AppUiFramework.ControlBuilder.SideBar.CreateSideBarItem();
            mReviewChangesItem.Content = BuildTabStripItemContent(PlasticImages.Name.CodeReviewChanges);
            mReviewChangesItem.Tag = reviewChangesPanel;
            mReviewChangesItem.Cursor = Cursors.Hand;
            string reviewChangesTabTooltip = string.Format(
                "{0} ({1})",
                PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.ReviewChangesButton),
                PlasticAvalonia.Ui.GetPlasticShortcut.ForReviewChanges.ToDisplayString());

            ToolTip.SetTip(mReviewChangesItem, reviewChangesTabTooltip);

            tabItems.Add(mConversationItem);
            tabItems.Add(mReviewChangesItem);

            // Assigns the items inside one init batch; conversation comes first and review changes
            // second.
            result.BeginInit();
            result.ItemsSource = tabItems;
            result.EndInit();

            return result;
        }

        /// <summary>
        /// Each tab shows only an icon, with no text label.
        /// </summary>
        Control BuildTabStripItemContent(PlasticImages.Name imageName)
        {
            StackPanel result = new StackPanel();
            result.Margin = new Thickness(-2, 7, 10, 7);
            result.Orientation = Orientation.Horizontal;

            Image image = AppUiFramework.ControlBuilder.Images.CreateImage(
                AppUiFramework.PlasticImages.GetImage(imageName), CONVERSATION_REVIEW_ICON_SIZE);

            result.Children.Add(image);

            return result;
        }

        const int CONVERSATION_REVIEW_ICON_SIZE = 22;

        TabStrip mTabStrip;
        TabStripItem mConversationItem;
        TabStripItem mReviewChangesItem;
        DockPanel mContentPanel;

        /// <summary>
        /// Field initializers run before the constructor body, so this is ready when
        /// BuildComponents hooks the selection event.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
