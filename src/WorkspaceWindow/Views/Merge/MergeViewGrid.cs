/*
 * Stacks the merge tree overlay, a horizontal splitter and the directory conflicts container in
 * three grid rows. The panel is shown or hidden by swapping row definitions. Hiding puts
 * zero-height rows in place of rows 1 and 2 and hides the splitter. Showing puts back the
 * definitions kept in fields: an auto-height splitter row and a 290-pixel container row. The grid
 * starts with the panel hidden.
 */
using Avalonia;
using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;

using PlasticGui.WorkspaceWindow.Merge;


namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    internal class MergeViewGrid
        : Grid
    {
        internal MergeViewGrid(
            TreeDataGrid tree,
            OverlayProgressControl overlayProgressControl,
            Panel directoryConflictsContainer)
        {
            mTreeDataGrid = tree;
            BuildComponents(overlayProgressControl, directoryConflictsContainer);
        }

        internal void ShowDirectoryConflictsPanel()
        {
            // Puts back the stored definitions rather than new ones, so the container returns to
            // its stored 290-pixel, minimum-50 row.
            RowDefinitions[DIR_CONFLICTS_SPLITTER_GRID_ROW] = mDirectoryConflictsSplitterRowDefinition;
            RowDefinitions[DIR_CONFLICTS_CONTAINER_GRID_ROW] = mDirectoryConflictsContainerRowDefinition;
            mSplitter.IsVisible = true;
            // The tree gets a 1-pixel bottom border only while the panel below it is shown.
            mTreeDataGrid.BorderThickness = mTreeDataGrid.BorderThickness.WithBottom(1);
        }

        internal void HideDirectoryConflictsPanel()
        {
            mSplitter.IsVisible = false;
            mTreeDataGrid.BorderThickness = mTreeDataGrid.BorderThickness.WithBottom(0);
            // New zero-height rows collapse both rows, while the fields keep the definitions that
            // ShowDirectoryConflictsPanel puts back.
            RowDefinitions[DIR_CONFLICTS_SPLITTER_GRID_ROW] = new RowDefinition(new GridLength(0));
            RowDefinitions[DIR_CONFLICTS_CONTAINER_GRID_ROW] = new RowDefinition(new GridLength(0));
        }

        void BuildComponents(
            OverlayProgressControl overlayProgressControl,
            Panel directoryConflictsContainer)
        {
            // A star row takes whatever height rows 1 and 2 leave, but never less than 50 pixels.
            var treeRowDefinition = new RowDefinition(1, GridUnitType.Star);
            treeRowDefinition.MinHeight = 50;

            mDirectoryConflictsSplitterRowDefinition = new RowDefinition(1, GridUnitType.Auto);
            mDirectoryConflictsContainerRowDefinition = new RowDefinition(290, GridUnitType.Pixel);
            mDirectoryConflictsContainerRowDefinition.MinHeight = 50;

            RowDefinitions.Add(treeRowDefinition);
            RowDefinitions.Add(mDirectoryConflictsSplitterRowDefinition);
            RowDefinitions.Add(mDirectoryConflictsContainerRowDefinition);

            mSplitter = Splitters.CreateHorizontalSplitter();

            SetRow(overlayProgressControl, 0);
            SetRow(mSplitter, DIR_CONFLICTS_SPLITTER_GRID_ROW);
            SetRow(directoryConflictsContainer, DIR_CONFLICTS_CONTAINER_GRID_ROW);

            Children.Add(overlayProgressControl);
            Children.Add(mSplitter);
            Children.Add(directoryConflictsContainer);

            // All three children are already in the grid; hiding here just gives rows 1 and 2 no
            // height until ShowDirectoryConflictsPanel is called.
            HideDirectoryConflictsPanel();
        }

        TreeDataGrid mTreeDataGrid;
        GridSplitter mSplitter;

        RowDefinition mDirectoryConflictsSplitterRowDefinition;
        RowDefinition mDirectoryConflictsContainerRowDefinition;

        /// <summary>
        /// Indexes into RowDefinitions; row 0 holds the tree overlay.
        /// </summary>
        const int DIR_CONFLICTS_SPLITTER_GRID_ROW = 1;
        const int DIR_CONFLICTS_CONTAINER_GRID_ROW = 2;
    }
}
