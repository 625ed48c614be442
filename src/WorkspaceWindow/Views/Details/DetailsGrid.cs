/*
 * Lays out the properties side view as a four-row grid: a header with a close action, the preview
 * panel, a horizontal splitter and the properties panel. The two panels come from the caller and
 * are only placed here. The grid creates and owns just the header, and that header is the only
 * thing Dispose releases.
 */
using Avalonia.Controls;
using Avalonia.Layout;

using PlasticGui;

using AppUiFramework.ControlBuilder;
using PlasticAvalonia.WorkspaceWindow.Views.Details.Preview;

namespace PlasticAvalonia.WorkspaceWindow.Views.Details
{
    internal class DetailsGrid : Grid
    {
        /// <summary>
        /// Lower bound for the preview row. The properties row adds 24 to it, so dragging the
        /// splitter stops at 60 and 84 pixels.
        /// </summary>
        const double MIN_ROW_HEIGHT = 60;
        const double COMMENTS_HEIGHT_PERCENT_DEFAULT = 0.4;
        const double PREVIEW_IMAGE_HEIGHT_PERCENT_DEFAULT = 1d;

        internal DetailsGrid(
            PreviewPanel previewPanel,
            PropertiesPanel propertiesPanel,
            System.Action onCloseAction)
        {
            mPreviewPanel = previewPanel;
            mPropertiesPanel = propertiesPanel;
            BuildComponents(onCloseAction);
        }

        internal void Dispose()
        {
            mHeader.Dispose();
        }

        void BuildComponents(System.Action onCloseAction)
        {
            RowDefinition commentsRow = new RowDefinition();
            RowDefinition imageRow = new RowDefinition();
            RowDefinition splitterRow = new RowDefinition();

            mHeader = DetailsViewHeader.CreateForSideView(
                PlasticLocalization.GetString(PlasticLocalization.Name.PropertiesTab),
                onCloseAction,
                null, null, false);

            // Star heights share whatever the header and splitter rows leave. With 1 against 0.4,
            // the preview gets 1/1.4 and the properties 0.4/1.4, so 700 spare pixels split into
            // 500 and 200.
            imageRow.Height = new GridLength(
                PREVIEW_IMAGE_HEIGHT_PERCENT_DEFAULT, GridUnitType.Star);
            commentsRow.Height = new GridLength(
                COMMENTS_HEIGHT_PERCENT_DEFAULT, GridUnitType.Star);
            imageRow.MinHeight = MIN_ROW_HEIGHT;
            commentsRow.MinHeight = MIN_ROW_HEIGHT + 24;
            splitterRow.Height = new GridLength(1, GridUnitType.Auto);

            // The order rows are added in must match the SetRow indices below: header 0, preview
            // 1, splitter 2, properties 3.
            RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            RowDefinitions.Add(imageRow);
            RowDefinitions.Add(splitterRow);
            RowDefinitions.Add(commentsRow);

            // The splitter sits in its own Auto row between the two star rows, so dragging it
            // trades height between preview and properties.
            mPreviewSplitter = Splitters.CreateHorizontalSplitter();

            Grid.SetRow(mHeader, 0);
            Grid.SetRow(mPreviewPanel, 1);
            Grid.SetRow(mPreviewSplitter, 2);
            Grid.SetRow(mPropertiesPanel, 3);

            Children.Add(mHeader);
            Children.Add(mPreviewPanel);
            Children.Add(mPreviewSplitter);
            Children.Add(mPropertiesPanel);
        }

        DetailsViewHeader mHeader;

        GridSplitter mPreviewSplitter;

        readonly PreviewPanel mPreviewPanel;
        readonly PropertiesPanel mPropertiesPanel;
    }
}
