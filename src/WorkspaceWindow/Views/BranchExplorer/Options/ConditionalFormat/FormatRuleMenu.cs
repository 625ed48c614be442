/*
 * Builds the context menu behind the add format dropdown: two fixed branch rules, a separator,
 * then custom query rules for branches, changesets and labels. Each item's click logs a
 * "brex-custom-colors" help event and asks the owning FiltersAndConditionalFormatPanel to append a
 * rule with the matching type and target. Each item is built lazily by its getter and cached in a
 * field. BuildComponents calls every getter once from the constructor, and Dispose later detaches
 * the handler from each cached item.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Menu;
using AppUiFramework.Exceptions;

using PlasticGui.WorkspaceWindow.Configuration;
using Rule = PlasticGui.WorkspaceWindow.Configuration.Rule;
using MenuBuilder = AppUiFramework.Menu.MenuBuilder;
using PlasticGui;
using PlasticGui.Help;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ConditionalFormat
{
    internal class FormatRuleMenu
    {
        /// <summary>
        /// Set by BuildComponents during construction, so it is available as soon as the
        /// constructor returns.
        /// </summary>
        internal ContextMenu Menu { get { return mMenu; } }

        internal FormatRuleMenu(
            FiltersAndConditionalFormatPanel view,
            GuiHelpEvents guiHelpEvents)
        {
            mView = view;
            mGuiHelpEvents = guiHelpEvents;
            BuildComponents();
        }

        /// <summary>
        /// The item labelled as non-integrated branches creates a rule of type
        /// BranchesPendingMerges.
        /// </summary>
        void BranchesPendingMergesRule_Click(object sender, EventArgs e)
        {
            CreateNewRule(Rule.Type.BranchesPendingMerges, Rule.FormattedObject.Branch);
        }

        void ActiveBranchRule_Click(object sender, EventArgs e)
        {
            CreateNewRule(Rule.Type.ActiveBranch, Rule.FormattedObject.Branch);
        }

        /// <summary>
        /// The three custom items all use Rule.Type.Custom and differ only in the object the rule
        /// formats.
        /// </summary>
        void CustomBranchRule_Click(object sender, EventArgs e)
        {
            CreateNewRule(Rule.Type.Custom, Rule.FormattedObject.Branch);
        }

        void CustomChangesetRule_Click(object sender, EventArgs e)
        {
            CreateNewRule(Rule.Type.Custom, Rule.FormattedObject.Changeset);
        }

        void CustomLabelRule_Click(object sender, EventArgs e)
        {
            CreateNewRule(Rule.Type.Custom, Rule.FormattedObject.Label);
        }

        void CreateNewRule(Rule.Type type, Rule.FormattedObject targetFormat)
        {
            // Every item logs the same help key, whatever rule type it adds.
            mGuiHelpEvents.AddGuiEvent("brex-custom-colors", DateTime.Now);
            mView.CreateNewRule(type, targetFormat);
        }

        /// <summary>
        /// On the first call, the item is built and its click handler registered. Later calls
        /// return the cached item, so the handler is registered only once. The other four getters
        /// follow the same pattern.
        /// </summary>
        MenuItem GetNonIntegratedBranchesMenuItem()
        {
            if (mBranchesPendingMergesRuleMenuItem == null)
            {
                mBranchesPendingMergesRuleMenuItem = CreateMenuItem(
                    PlasticLocalization.Name.NonIntegratedBranchesMenuItem,
                    BranchesPendingMergesRule_Click,
                    mEventExceptionsCatcher);
            }
            return mBranchesPendingMergesRuleMenuItem;
        }

        MenuItem GetActiveBranchMenuItem()
        {
            if (mActiveBranchRuleMenuItem == null)
            {
                mActiveBranchRuleMenuItem = CreateMenuItem(
                    PlasticLocalization.Name.ActiveBranchMenuItem,
                    ActiveBranchRule_Click,
                    mEventExceptionsCatcher);
            }
            return mActiveBranchRuleMenuItem;
        }

        MenuItem GetCustomBranchQueryMenuItem()
        {
            if (mCustomBranchRuleMenuItem == null)
            {
                mCustomBranchRuleMenuItem = CreateMenuItem(
                    PlasticLocalization.Name.CustomBranchQueryMenuItem,
                    CustomBranchRule_Click,
                    mEventExceptionsCatcher);
            }
            return mCustomBranchRuleMenuItem;
        }

        MenuItem GetCustomChangesetQueryMenuItem()
        {
            if (mCustomChangesetRuleMenuItem == null)
            {
                mCustomChangesetRuleMenuItem = CreateMenuItem(
                    PlasticLocalization.Name.CustomChangesetQueryMenuItem,
                    CustomChangesetRule_Click,
                    mEventExceptionsCatcher);
            }
            return mCustomChangesetRuleMenuItem;
        }

        MenuItem GetCustomLabelQueryMenuItem()
        {
            if (mCustomLabelRuleMenuItem == null)
            {
                mCustomLabelRuleMenuItem = CreateMenuItem(
                    PlasticLocalization.Name.CustomLabelQueryMenuItem,
                    CustomLabelRule_Click,
                    mEventExceptionsCatcher);
            }
            return mCustomLabelRuleMenuItem;
        }

        /// <summary>
        /// Static, so the caller passes in the instance's catcher; this keeps each registration in
        /// the catcher that Dispose uses to unset it.
        /// </summary>
        static MenuItem CreateMenuItem(
            PlasticLocalization.Name text,
           EventHandler<RoutedEventArgs> clickEventHandler,
           EventExceptionsCatcher eventExceptionsCatcher)
        {
            MenuItem result = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(text));

            eventExceptionsCatcher.SetClickEvent(result, clickEventHandler);
            return result;
        }

        /// <summary>
        /// The constructor runs BuildComponents, which fills all five item fields, so each one
        /// unset here has been created.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mBranchesPendingMergesRuleMenuItem,
                BranchesPendingMergesRule_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mActiveBranchRuleMenuItem,
                ActiveBranchRule_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCustomBranchRuleMenuItem,
                CustomBranchRule_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCustomChangesetRuleMenuItem,
                CustomChangesetRule_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mCustomLabelRuleMenuItem,
                CustomLabelRule_Click);
        }

        /// <summary>
        /// Items appear in the order added. The separator divides the two fixed branch rules from
        /// the three custom query rules.
        /// </summary>
        void BuildComponents()
        {
            mMenu = new ContextMenu();

            List<Control> items = new List<Control>();
            items.Add(GetNonIntegratedBranchesMenuItem());
            items.Add(GetActiveBranchMenuItem());
            items.Add(new Separator());
            items.Add(GetCustomBranchQueryMenuItem());
            items.Add(GetCustomChangesetQueryMenuItem());
            items.Add(GetCustomLabelQueryMenuItem());

            mMenu.ItemsSource = items;
        }

        ContextMenu mMenu;
        MenuItem mBranchesPendingMergesRuleMenuItem;
        MenuItem mActiveBranchRuleMenuItem;
        /// <summary>
        /// The panel that receives the new rules created from this menu.
        /// </summary>
        FiltersAndConditionalFormatPanel mView;
        MenuItem mCustomBranchRuleMenuItem;
        MenuItem mCustomChangesetRuleMenuItem;
        MenuItem mCustomLabelRuleMenuItem;
        GuiHelpEvents mGuiHelpEvents;
        /// <summary>
        /// Shared by all five menu items, for registering handlers here and unsetting them in
        /// Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
