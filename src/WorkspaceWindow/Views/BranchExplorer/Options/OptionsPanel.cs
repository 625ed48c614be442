/*
 * Side panel of the Branch Explorer that stacks five collapsible sections: properties, attributes,
 * filters and conditional format, display options, and changeset colors. The constructor builds
 * the sections in a fixed order whose positions match the *_PANEL_INDEX constants. It then reopens
 * the sections recorded in the saved GUI configuration, and each later expand or collapse by the
 * user rewrites that record as a flag set and saves it. The other methods pass configuration,
 * repository, user and replication-source updates on to the section panels that use them, and
 * Dispose releases all five.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Media;
using AppUiFramework.Controls;

using Codice.CM.Common;
using Codice.Client.Common;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByReplicationSource;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByUser;
using PlasticAvalonia.WorkspaceWindow.Views.Attributes;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ConditionalFormat;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.DisplayOptions;
using PlasticAvalonia.WorkspaceWindow.Views.Properties;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options
{
    internal class OptionsPanel : ExpanderGroup
    {
        internal DisplayOptionsPanel DisplayOptionsPanel { get { return mDisplayOptionsPanel;} }
        internal PropertiesPanel PropertiesPanel { get { return mPropertiesPanel; } }
        internal AttributesPanel AttributesPanel { get { return mAttributesPanel; } }

        /// <summary>
        /// Flag set stored as an int in BrExExpandedOptionsPanels. NotSet (0) means nothing has
        /// been stored yet. None (bit 0) is included in every value written once the user toggles a
        /// section, so a state with all sections collapsed is stored as 1 rather than 0 and is not
        /// read back as the first-run default.
        /// </summary>
        [Flags]
        enum ExpandedPanelTypes
        {
            NotSet = 0,
            None = 1 << 0,
            Properties = 1 << 1,
            Attributes = 1 << 2,
            FiltersAndConditionalFormat = 1 << 3,
            DisplayOptions = 1 << 4,
            ChangesetColors = 1 << 5
        }

        internal OptionsPanel(
            RepositorySpec repSpec,
            PlasticWindow window,
            BranchExplorerView brExView,
            GuiHelpEvents guiHelpEvents)
        {
            BuildComponents(
                repSpec,
                window,
                brExView,
                guiHelpEvents);

            // Must run after BuildComponents, because Expand addresses the expanders by the
            // indexes they received when they were added.
            ExpandPanels(
                (ExpandedPanelTypes)PlasticGuiConfig.Get().Configuration.BrExExpandedOptionsPanels);
        }

        public override void Dispose()
        {
            base.Dispose();

            mDisplayOptionsPanel.Dispose();
            mFiltersAndConditionalFormatPanel.Dispose();
            mPropertiesPanel.Dispose();
            mAttributesPanel.Dispose();
            mChangesetColorsPanel.Dispose();
        }

        internal void Refresh()
        {
            mPropertiesPanel.Refresh();
            mAttributesPanel.Refresh();
        }

        internal void SetWorkspaceUIConfiguration(
            WorkspaceUIConfiguration workspaceUIConfiguration,
            List<BrExUserColor> usersColorsConfig
            )
        {
            mDisplayOptionsPanel.SetWorkspaceUIConfiguration(workspaceUIConfiguration);
            mFiltersAndConditionalFormatPanel.SetWorkspaceUIConfiguration(workspaceUIConfiguration);
            mChangesetColorsPanel.SetWorkspaceUIConfiguration(workspaceUIConfiguration, usersColorsConfig);
        }

        internal void LoadWorkspaceUIConfiguration()
        {
            mDisplayOptionsPanel.LoadConfiguration();
            mFiltersAndConditionalFormatPanel.LoadConfigRules();
            mChangesetColorsPanel.LoadConfiguration();
        }

        /// <summary>
        /// The question is shown only when the properties panel reports an edited comment. If the
        /// user declines, the save is skipped.
        /// </summary>
        internal void CheckDirtyComments()
        {
            if (!mPropertiesPanel.IsCommentDirty)
                return;

            if (!UserWantsSaveComments())
                return;

            mPropertiesPanel.SaveComments();
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mPropertiesPanel.UpdateRepositorySpec(repSpec);
            mAttributesPanel.UpdateRepositorySpec(repSpec);
        }

        internal void SetAvailableUsers(
            List<ResolvedUser> availableUsers)
        {
            mChangesetColorsPanel.SetAvailableUsers(availableUsers);
        }

        internal void SetAvailableReplicationSources(ReplicationSourcesColorConfig replicationSourcesColorConfig)
        {
            mChangesetColorsPanel.SetReplicationSourcesColorConfig(replicationSourcesColorConfig);
        }

        internal void Clear()
        {
            mPropertiesPanel.Clear();
            mAttributesPanel.Clear();
        }

        /// <summary>
        /// Restores the stored expansion state. mIsApplyingConfig stays true for the whole call and
        /// is reset in finally, so the change notifications raised by Expand do not write a
        /// half-applied state back to the configuration. With NotSet only the properties section
        /// opens; a stored value of 6 (Properties 2 | Attributes 4) opens the first two sections.
        /// </summary>
        void ExpandPanels(ExpandedPanelTypes expandedOptionsPanels)
        {
            mIsApplyingConfig = true;
            try
            {
                if (expandedOptionsPanels == ExpandedPanelTypes.NotSet)
                {
                    Expand(PROPERTIES_PANEL_INDEX);
                    return;
                }

                if (expandedOptionsPanels.HasFlag(ExpandedPanelTypes.Properties))
                    Expand(PROPERTIES_PANEL_INDEX);

                if (expandedOptionsPanels.HasFlag(ExpandedPanelTypes.Attributes))
                    Expand(ATTRIBUTES_PANEL_INDEX);

                if (expandedOptionsPanels.HasFlag(ExpandedPanelTypes.FiltersAndConditionalFormat))
                    Expand(FILTERS_AND_CONDITIONAL_FORMAT_PANEL_INDEX);

                if (expandedOptionsPanels.HasFlag(ExpandedPanelTypes.DisplayOptions))
                    Expand(DISPLAY_OPTIONS_PANEL_INDEX);

                if (expandedOptionsPanels.HasFlag(ExpandedPanelTypes.ChangesetColors))
                    Expand(CHANGESET_COLORS_PANEL_INDEX);
            }
            finally
            {
                mIsApplyingConfig = false;
            }
        }

        /// <summary>
        /// Rebuilds the whole flag set from the current state of every expander rather than
        /// toggling the one that changed, then saves the configuration at once. With properties and
        /// display options open, the saved value is None 1 | Properties 2 | DisplayOptions 16 = 19.
        /// </summary>
        protected override void OnExpanderStateChanged(
            int index, bool isExpanded)
        {
            if (mIsApplyingConfig)
                return;

            ExpandedPanelTypes expandedOptionsPanels = ExpandedPanelTypes.None;

            for (int i = 0; i < Expanders.Count; i++)
            {
                if (i == PROPERTIES_PANEL_INDEX && Expanders[i].IsExpanded)
                    expandedOptionsPanels |= ExpandedPanelTypes.Properties;

                if (i == ATTRIBUTES_PANEL_INDEX && Expanders[i].IsExpanded)
                    expandedOptionsPanels |= ExpandedPanelTypes.Attributes;

                if (i == FILTERS_AND_CONDITIONAL_FORMAT_PANEL_INDEX && Expanders[i].IsExpanded)
                    expandedOptionsPanels |= ExpandedPanelTypes.FiltersAndConditionalFormat;

                if (i == DISPLAY_OPTIONS_PANEL_INDEX && Expanders[i].IsExpanded)
                    expandedOptionsPanels |= ExpandedPanelTypes.DisplayOptions;

                if (i == CHANGESET_COLORS_PANEL_INDEX && Expanders[i].IsExpanded)
                    expandedOptionsPanels |= ExpandedPanelTypes.ChangesetColors;
            }

            PlasticGuiConfig.Get().Configuration.BrExExpandedOptionsPanels =
                (int)expandedOptionsPanels;
            PlasticGuiConfig.Get().Save();
        }

        bool UserWantsSaveComments()
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.ItemPropertiesTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveObjectCommentsQuestion),
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveCommentButton));
        }

        /// <summary>
        /// The order of the Add calls fixes the expander indexes: properties 0, attributes 1,
        /// filters 2, display options 3, changeset colors 4. Reordering them requires changing the
        /// index constants to match, or saved expansion states will open the wrong sections.
        /// </summary>
        void BuildComponents(
            RepositorySpec repSpec,
            PlasticWindow window,
            BranchExplorerView brExView,
            GuiHelpEvents guiHelpEvents)
        {
            UseLayoutRounding = false;

            mPropertiesPanel = new PropertiesPanel(repSpec, window.WorkspacePanel.WorkspaceView);
            mAttributesPanel = new AttributesPanel(repSpec, window.WorkspacePanel.WorkspaceView, window);
            mFiltersAndConditionalFormatPanel =
                new FiltersAndConditionalFormatPanel(brExView, guiHelpEvents);
            mDisplayOptionsPanel = new DisplayOptionsPanel(brExView, guiHelpEvents);
            mChangesetColorsPanel = new ChangesetColorsPanel(repSpec, window, brExView);

            Add(BuildExpanderHeader(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PropertiesLegend)),
                mPropertiesPanel);

            Add(BuildExpanderHeader(
                    PlasticLocalization.GetString(PlasticLocalization.Name.AttributesLegend)),
                mAttributesPanel);

            Add(BuildExpanderHeader(
                    PlasticLocalization.GetString(PlasticLocalization.Name.Filter)),
                mFiltersAndConditionalFormatPanel);

            Add(BuildExpanderHeader(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DisplayOptions)),
                mDisplayOptionsPanel);

            Add(BuildExpanderHeader(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColorsOptions)),
                mChangesetColorsPanel);
        }

        static Control BuildExpanderHeader(string text)
        {
            TextBlock textBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(text);
            textBlock.FontWeight = FontWeight.Bold;

            return textBlock;
        }

        PropertiesPanel mPropertiesPanel;
        AttributesPanel mAttributesPanel;
        FiltersAndConditionalFormatPanel mFiltersAndConditionalFormatPanel;
        DisplayOptionsPanel mDisplayOptionsPanel;
        ChangesetColorsPanel mChangesetColorsPanel;
        /// <summary>
        /// True while ExpandPanels applies the stored state; OnExpanderStateChanged ignores
        /// notifications during that time.
        /// </summary>
        bool mIsApplyingConfig;

        /// <summary>
        /// Positions of the sections in the expander group, as set by the Add order in
        /// BuildComponents and used both to restore and to record expansion.
        /// </summary>
        const int PROPERTIES_PANEL_INDEX = 0;
        const int ATTRIBUTES_PANEL_INDEX = 1;
        const int FILTERS_AND_CONDITIONAL_FORMAT_PANEL_INDEX = 2;
        const int DISPLAY_OPTIONS_PANEL_INDEX = 3;
        const int CHANGESET_COLORS_PANEL_INDEX = 4;
    }
}
