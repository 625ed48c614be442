/*
 * Shows a two-segment toggle that switches the branches view between a flat list and a tree, and
 * remembers the choice in the saved GUI configuration. The constructor reads the stored mode,
 * builds the toggle and hooks its selection event. Each user switch updates `mViewMode`, tells the
 * `ISwitchViewMode` receiver and saves the config. `OnViewModeChanged` then reads the same
 * `mViewMode` to recolor the two icons and show or hide the grid's expanders. `Dispose` removes
 * the handler that `BuildComponents` attached.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticGui.WorkspaceWindow.QueryViews.Branches;
using PlasticGui.WorkspaceWindow;
using AvaloniaControlBuilder = AppUiFramework.ControlBuilder;
using System;
using PlasticGui;
using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches
{
    internal class BranchesViewModePanel : Panel
    {
        internal FillBranchesView.ViewMode ViewMode { get { return mViewMode; } }
        internal ButtonGroup ViewModeButtonGroup { get { return mViewModeButtonGroup; } }

        internal BranchesViewModePanel(ISwitchViewMode switchViewMode)
        {
            mSwitchViewMode = switchViewMode;
            // The stored flag picks the starting mode: true gives Tree and false gives List, so
            // the toggle reopens in the last mode saved.
            mViewMode = PlasticGuiConfig.Get().Configuration.BranchesViewAsATree ?
                FillBranchesView.ViewMode.Tree : FillBranchesView.ViewMode.List;
            // The controls come back through out parameters because only the constructor may
            // assign the readonly image and button-group fields.
            BuildComponents(mViewMode, out mViewModeButtonGroup, out mListModeImage, out mTreeModeImage);
        }

        /// <summary>
        /// Dims whichever icon is not active and shows expanders only in tree mode; for example, in
        /// Tree mode the list icon gets `DisabledIcon`, the tree icon gets `Icon`, and expanders
        /// become visible. It reads `mViewMode`, so it reflects the most recent segment change.
        /// </summary>
        internal void OnViewModeChanged(TreeDataGrid tree)
        {
            mListModeImage.Source = PlasticImages.GetImage(
                PlasticImages.Name.ViewModeList, mViewMode == FillBranchesView.ViewMode.List ?
                    ThemeBrushes.Name.Icon : ThemeBrushes.Name.DisabledIcon);

            mTreeModeImage.Source = PlasticImages.GetImage(
                PlasticImages.Name.ViewModeTree, mViewMode == FillBranchesView.ViewMode.Tree ?
                    ThemeBrushes.Name.Icon : ThemeBrushes.Name.DisabledIcon);

            TreeDataGridProperties.SetAreExpandersVisible(tree,
                mViewMode == FillBranchesView.ViewMode.Tree);
        }

        /// <summary>
        /// Removes the selection handler registered in `BuildComponents`, so later segment changes
        /// no longer switch the view or write the config.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                mViewModeButtonGroup, ViewModeButtonGroup_SelectedSegmentChanged);
        }

        void ViewModeButtonGroup_SelectedSegmentChanged(object sender, EventArgs e)
        {
            // Segment 0 is List and any other index is Tree; this matches the order in which
            // `CreateViewModeButtonGroup` adds the segments.
            mViewMode = mViewModeButtonGroup.SelectedSegment == 0 ?
                FillBranchesView.ViewMode.List : FillBranchesView.ViewMode.Tree;

            mSwitchViewMode.To(mViewMode);

            // Every switch writes the config and saves it immediately, so the next constructor
            // starts in this mode.
            PlasticGuiConfig.Get().Configuration.BranchesViewAsATree =
                mViewMode == FillBranchesView.ViewMode.Tree;
            PlasticGuiConfig.Get().Save();
        }

        void BuildComponents(
            FillBranchesView.ViewMode viewMode,
            out ButtonGroup viewModeButtonGroup,
            out Image listModeImage,
            out Image treeModeImage)
        {
            viewModeButtonGroup = CreateViewModeButtonGroup(out listModeImage, out treeModeImage);
            // The initial segment is set before the handler is attached, so restoring the saved
            // mode neither calls `mSwitchViewMode` nor saves the config again.
            viewModeButtonGroup.SelectedSegment = viewMode == FillBranchesView.ViewMode.List ? 0 : 1;

            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                viewModeButtonGroup, ViewModeButtonGroup_SelectedSegmentChanged);

            this.Children.Add(viewModeButtonGroup);
        }

        static ButtonGroup CreateViewModeButtonGroup(
            out Image listModeImage, out Image treeModeImage)
        {
            ButtonGroup result = AvaloniaControlBuilder.ButtonGroups.CreateButtonGroup();

            // Both icons are forced to 16 by 16, so the two segments stay the same size whatever
            // the source images measure.
            int iconSize = 16;
            listModeImage = AvaloniaControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.ViewModeList));
            listModeImage.Height = listModeImage.Width = iconSize;
            treeModeImage = AvaloniaControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.ViewModeTree));
            treeModeImage.Height = treeModeImage.Width = iconSize;

            Panel listModePanel = CreateButtonPanel(
                listModeImage,
                PlasticLocalization.Name.ListLowerCase);

            Panel treeModePanel = CreateButtonPanel(
                treeModeImage,
                PlasticLocalization.Name.TreeLowerCase);

            result.HorizontalAlignment = HorizontalAlignment.Center;

            // The list panel is added first and becomes segment 0, and the tree panel becomes
            // segment 1; the index checks elsewhere depend on this order.
            result.AddSegments(listModePanel, treeModePanel);
            return result;
        }

        static Panel CreateButtonPanel(
            Image image, PlasticLocalization.Name localizationKey)
        {
            string labelText = PlasticLocalization.GetString(localizationKey);
            TextBlock buttonText = AvaloniaControlBuilder.TextBlocks.CreateTextBlock(labelText);
            buttonText.VerticalAlignment = VerticalAlignment.Center;

            StackPanel stackPanel = new StackPanel();
            // Each segment lays out its icon and localized label side by side, with 5 units of
            // space between them.
            stackPanel.Spacing = 5;
            stackPanel.Orientation = Orientation.Horizontal;
            stackPanel.Children.Add(image);
            stackPanel.Children.Add(buttonText);
            return stackPanel;
        }

        private FillBranchesView.ViewMode mViewMode;
        private readonly Image mListModeImage;
        private readonly Image mTreeModeImage;
        private readonly ButtonGroup mViewModeButtonGroup;

        private readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
        private readonly ISwitchViewMode mSwitchViewMode;

        internal interface ISwitchViewMode
        {
            void To(FillBranchesView.ViewMode mode);
        }
    }
}
