/*
 * Wraps a PropertiesPanel in a themed background inside a Border and shows the reviewed changeset
 * in it. The constructor builds the panel first, because it must exist before
 * CalculateChangesetMetadata.ForDisplay is given it together with the progress controls. The
 * changeset itself is passed only to that metadata call. Dispose forwards to the properties panel.
 */
using Codice.CM.Common;

using Avalonia.Controls;
using PlasticAvalonia.WorkspaceWindow.Views.Properties;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;

using PlasticAvalonia.WorkspaceWindow.Views;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff.Type;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Type
{
    internal class ReviewChangesetPanel : Border
    {
        internal PropertiesPanel PropertiesPanel
        {
            get { return mPropertiesPanel; }
        }

        internal ReviewChangesetPanel(
            RepositorySpec repSpec,
            ChangesetInfo reviewedCset,
            IProgressControls progressControls,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow)
        {
            // The field is readonly, so the panel is returned through an out parameter.
            BuildComponents(
                repSpec,
                launchDiffs,
                workspaceWindow,
                out mPropertiesPanel);

            // Must follow BuildComponents, because mPropertiesPanel is the display target it
            // fills.
            CalculateChangesetMetadata.ForDisplay(
                repSpec,
                reviewedCset,
                mPropertiesPanel,
                progressControls);
        }

        internal void Dispose()
        {
            mPropertiesPanel.Dispose();
        }

        void BuildComponents(
            RepositorySpec repSpec,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow,
            out PropertiesPanel propertiesPanel)
        {
            propertiesPanel = new PropertiesPanel(
                repSpec,
                launchDiffs,
                workspaceWindow,
                bIsObjectLinkClickable: true,
                bFillCommentArea: true);

            // An inner Border supplies the selected-node background. The outer Border is left with
            // its defaults.
            Border propertiesPanelBorder = new Border();
            propertiesPanelBorder.Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.Branches_SemiExpanded_BackgroundSelectedNode);
            propertiesPanelBorder.Child = propertiesPanel;

            Child = propertiesPanelBorder;
        }

        readonly PropertiesPanel mPropertiesPanel;
    }
}
