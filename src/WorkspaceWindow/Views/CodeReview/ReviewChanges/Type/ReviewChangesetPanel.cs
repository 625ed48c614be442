/*
 * Shows the properties of the changeset under review, below a single-segment button group and a
 * separator, with a top border above everything. The panel passes itself as
 * CalculateChangesetMetadata.IPanel to ForDisplay. Metadata comes back through the explicit Fill
 * method, which puts it into the properties panel. Components are built in the constructor before
 * the metadata request starts, because Fill writes into mPropertiesPanel.
 */
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Theme;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Type;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Type
{
    internal class ReviewChangesetPanel : Avalonia.Controls.Border,
        CalculateChangesetMetadata.IPanel
    {
        internal ReviewChangesetPanel(
            RepositorySpec repSpec,
            ChangesetInfo reviewedCset,
            IProgressControls progressControls)
        {
            BuildComponents();
            DisplayChangesetInfo(repSpec, reviewedCset, progressControls);
        }

        internal void Dispose()
        {
            // Only the button group is disposed here.
            mButtonGroup.Dispose();
        }

        void CalculateChangesetMetadata.IPanel.Fill(PlasticGui.Diff.DiffViewObjectMetadata metadata)
        {
            mPropertiesPanel.SetMetadata(metadata);
        }

        void BuildComponents()
        {
            // Thickness(0, 1, 0, 0) draws a top edge only, 1 unit thick.
            BorderThickness = new Avalonia.Thickness(0, 1, 0, 0);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.PanelBorderBrush);
            Child = CreateContentPanel();
        }

        Avalonia.Controls.Panel CreateContentPanel()
        {
            Avalonia.Controls.DockPanel panel = new Avalonia.Controls.DockPanel();

            mButtonGroup = ButtonGroups.CreateButtonGroup();
            mButtonGroup.AddSegments(new[] {
                PlasticLocalization.GetString(PlasticLocalization.Name
                    .ChangesetReviewChangesView) });
            ReviewTypeButtonGroupStyle.Set(mButtonGroup);
            // With a single segment, index 0 is the only valid selection.
            mButtonGroup.SelectedSegment = 0;

            Avalonia.Controls.Panel separatorPanel = Separators.CreateHorizontalSeparator();

            mPropertiesPanel = new PropertiesPanel();

            // The button group and the separator dock to the top in that order. The properties
            // panel is added last with no dock, so it takes the remaining space.
            Avalonia.Controls.DockPanel.SetDock(mButtonGroup, Avalonia.Controls.Dock.Top);
            Avalonia.Controls.DockPanel.SetDock(separatorPanel, Avalonia.Controls.Dock.Top);

            panel.Children.Add(mButtonGroup);
            panel.Children.Add(separatorPanel);
            panel.Children.Add(mPropertiesPanel);

            return panel;
        }

        void DisplayChangesetInfo(
            RepositorySpec repSpec,
            ChangesetInfo csetInfo,
            IProgressControls progressControls)
        {
            CalculateChangesetMetadata.ForDisplay(
                repSpec,
                csetInfo,
                this,
                progressControls);
        }

        AppUiFramework.Controls.ButtonGroup mButtonGroup;
        PropertiesPanel mPropertiesPanel;
    }
}
