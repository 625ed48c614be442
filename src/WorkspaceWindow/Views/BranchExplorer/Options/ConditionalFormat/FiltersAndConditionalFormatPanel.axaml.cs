/*
 * Builds the panel where branch explorer filter and format rules are listed, added and applied. At
 * construction, each rule already in the configuration becomes a RulePanel in a scrolling stack.
 * The inclusion and exclusion buttons and the FormatRuleMenu all append new RulePanels through
 * CreateNewRule. Apply reads the RulePanels in display order into a new rule list, stores it in
 * the configuration, saves it for the viewer's workspace and refreshes the view. All click
 * handlers go through one EventExceptionsCatcher, and Dispose detaches them and disposes the menu
 * and each RulePanel.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Configuration;
using Rule = PlasticGui.WorkspaceWindow.Configuration.Rule;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ConditionalFormat
{
    internal class FiltersAndConditionalFormatPanel : DockPanel
    {
        internal FiltersAndConditionalFormatPanel(
            BranchExplorerViewer brExViewer,
            IRefreshableView brExView,
            GuiHelpEvents guiHelpEvents,
            WorkspaceUIConfiguration config)
        {
            mBrExViewer = brExViewer;
            mBrExView = brExView;
            mGuiHelpEvents = guiHelpEvents;
            mConfig = config;

            // The control fields are readonly, so BuildComponents hands them back through out
            // parameters instead of setting them itself. The four fields above are assigned first
            // because the click handlers wired here read them later.
            BuildComponents(
                guiHelpEvents,
                config,
                out mAddInclusionButton,
                out mAddExclusionButton,
                out mAddFormatButton,
                out mFormatRuleMenu,
                out mRulesPanel,
                out mApplyButton);
        }

        internal void Dispose()
        {
            mFormatRuleMenu.Dispose();

            // Every child that CreateNewRule or CreateRulesPanel adds is a RulePanel, so each one
            // is disposed here.
            foreach (var child in mRulesPanel.Children)
                (child as RulePanel).Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(mAddInclusionButton, AddInclusion_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mAddExclusionButton, AddExclusion_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mAddFormatButton, AddFormat_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mApplyButton, ApplyButton_Click);
        }

        /// <summary>
        /// Shared entry point for the add buttons and for FormatRuleMenu items. The new panel goes
        /// to the end of the stack, so its rule is saved last until the next Apply.
        /// </summary>
        internal void CreateNewRule(Rule.Type type, Rule.FormattedObject formatTarget)
        {
            RulePanel rulePanel = new RulePanel(type, formatTarget);
            rulePanel.CreateView(mRulesPanel);

            mRulesPanel.Children.Add(rulePanel);
        }

        void AddInclusion_Click(object sender, EventArgs e)
        {
            // Inclusion and exclusion clicks log the same help event key, so they are not told
            // apart in the help events.
            mGuiHelpEvents.AddGuiEvent("brex-filter-branches", DateTime.Now);
            CreateNewRule(Rule.Type.Inclusion, Rule.FormattedObject.Branch);
        }

        void AddExclusion_Click(object sender, EventArgs e)
        {
            mGuiHelpEvents.AddGuiEvent("brex-filter-branches", DateTime.Now);
            CreateNewRule(Rule.Type.Exclusion, Rule.FormattedObject.Branch);
        }

        void AddFormat_Click(object sender, EventArgs e)
        {
            // Placement is set on every click so the menu always opens below the button that owns
            // it.
            mAddFormatButton.ContextMenu.PlacementTarget = mAddFormatButton;
            mAddFormatButton.ContextMenu.Placement = PlacementMode.Bottom;
            mAddFormatButton.ContextMenu.Open(mAddFormatButton);
        }

        void ApplyButton_Click(object sender, EventArgs e)
        {
            // The button is disabled while rules are saved and the view refreshes, which blocks a
            // second Apply during that work.
            mApplyButton.IsEnabled = false;

            // Rules must be copied into the configuration before Save, or the saved file would
            // hold the previous rule set. Refresh comes last so the view reads the saved rules.
            SaveFilterRules();
            mConfig.Save(mBrExViewer.GetWorkspaceInfo());

            mBrExView.Refresh();

            mApplyButton.IsEnabled = true;
        }

        void SaveFilterRules()
        {
            List<Rule> filterRules = new List<Rule>();
            // Collected in child order, so the on-screen order becomes the configuration order.
            // With no children the result is an empty list, which replaces every existing rule.
            for (int i = 0; i < mRulesPanel.Children.Count; i++)
            {
                Rule rule = ((RulePanel)mRulesPanel.Children[i]).GetRule();
                filterRules.Add(rule);
            }

            // The list replaces the configuration's rules as a whole; nothing from the earlier
            // list is kept.
            mConfig.Rules = filterRules;
        }

        void BuildComponents(
            GuiHelpEvents guiHelpEvents,
            WorkspaceUIConfiguration config,
            out Button addInclusionButton,
            out Button addExclusionButton,
            out Button addFormatButton,
            out FormatRuleMenu formatRuleMenu,
            out StackPanel rulesPanel,
            out Button applyButton)
        {
            Margin = new Thickness(10, 5);

            Panel topSeparator = ControlBuilder.Separators.CreateHorizontalSeparator();
            topSeparator.Margin = new Thickness(0, 10);

            Panel buttonsContainer = CreateButtonsArea(
                guiHelpEvents,
                out addInclusionButton,
                out addExclusionButton,
                out addFormatButton,
                out formatRuleMenu);

            buttonsContainer.HorizontalAlignment = HorizontalAlignment.Center;

            Control rulesContainer = CreateRulesPanel(config, out rulesPanel);

            applyButton = ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.Apply));
            applyButton.HorizontalAlignment = HorizontalAlignment.Right;

            // Apply is wired here and the three add buttons in CreateButtonsArea, all through the
            // same catcher so that Dispose can unset each one.
            mEventExceptionsCatcher.SetClickEvent(applyButton, ApplyButton_Click);

            this.AddChildren(
                buttonsContainer,
                null,
                rulesContainer,
                null,
                applyButton);
        }

        Panel CreateButtonsArea(
            GuiHelpEvents guiHelpEvents,
            out Button addInclusionButton,
            out Button addExclusionButton,
            out Button addFormatButton,
            out FormatRuleMenu formatRuleMenu)
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;

            // The 6-unit side padding and 28-unit minimum height are shared by all three add
            // buttons so they line up in the row.
            int sidePadding = 6;
            int minHeight = 28;

            addInclusionButton = ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.AddInclusionFilterButton));
            addInclusionButton.Padding = new Thickness(sidePadding, 0);
            addInclusionButton.MinHeight = minHeight;

            mEventExceptionsCatcher.SetClickEvent(addInclusionButton, AddInclusion_Click);

            addExclusionButton = ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.AddExclusionFilterButton));
            addExclusionButton.Padding = new Thickness(sidePadding, 0);
            addExclusionButton.MinHeight = minHeight;

            mEventExceptionsCatcher.SetClickEvent(addExclusionButton, AddExclusion_Click);

            // The menu receives this panel so that its items can call back into CreateNewRule.
            formatRuleMenu = new FormatRuleMenu(
                this, guiHelpEvents);

            addFormatButton = ControlBuilder.Buttons.CreateDropDownButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddFormatButton),
                formatRuleMenu.Menu);
            addFormatButton.Padding = new Thickness(sidePadding, 0);
            addFormatButton.MinHeight = minHeight;

            // The click handler opens the button's ContextMenu below the button (see
            // AddFormat_Click).
            mEventExceptionsCatcher.SetClickEvent(addFormatButton, AddFormat_Click);

            // A horizontal margin on the middle button only spaces it 5 units from both
            // neighbours.
            addExclusionButton.Margin = new Thickness(5, 0);

            result.Children.Add(addInclusionButton);
            result.Children.Add(addExclusionButton);
            result.Children.Add(addFormatButton);
            return result;
        }

        /// <summary>
        /// Creates one RulePanel per configured rule, in configuration order. The stack sits in a
        /// ScrollViewer whose vertical bar shows only when needed, inside a border 1 unit thick.
        /// The stack is also returned through rulesPanel so the caller can keep it.
        /// </summary>
        static Control CreateRulesPanel(WorkspaceUIConfiguration config, out StackPanel rulesPanel)
        {
            rulesPanel = new StackPanel();
            foreach (Rule rule in config.Rules)
            {
                RulePanel rulePanel = new RulePanel(rule);
                rulePanel.CreateView(rulesPanel);
                rulesPanel.Children.Add(rulePanel);
            }

            ScrollViewer scrollViewer = new ScrollViewer();
            scrollViewer.Background = AppUiFramework.Theme.ThemeBrushes.GetBrush(AppUiFramework.Theme.ThemeBrushes.Name.Secondary);
            scrollViewer.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
            scrollViewer.Content = rulesPanel;

            Border result = ControlBuilder.Borders.CreateBorder(scrollViewer, new Thickness(1));
            result.Margin = new Thickness(0, 5);
            return result;
        }

        /// <summary>
        /// Set only through the out parameters of BuildComponents.
        /// </summary>
        readonly Button mAddInclusionButton;
        readonly Button mAddExclusionButton;
        readonly Button mAddFormatButton;
        readonly FormatRuleMenu mFormatRuleMenu;
        readonly StackPanel mRulesPanel;
        readonly Button mApplyButton;

        readonly BranchExplorerViewer mBrExViewer;
        readonly IRefreshableView mBrExView;
        readonly GuiHelpEvents mGuiHelpEvents;
        readonly WorkspaceUIConfiguration mConfig;

        /// <summary>
        /// Single catcher for every click registration in this panel; Dispose unsets through it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
