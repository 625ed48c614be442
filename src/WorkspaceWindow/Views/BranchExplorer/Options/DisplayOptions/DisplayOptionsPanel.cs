/*
 * Builds the branch explorer's display-options panel, a column of nine check boxes that each
 * mirror one flag of the workspace UI configuration's DisplayOptions. The constructor stores the
 * viewer and configuration, then BuildComponents creates every box, seeds its check state from the
 * configuration, registers its click handler through one shared EventExceptionsCatcher and stacks
 * the boxes inside a scroll viewer. Each click handler copies its box's state into the matching
 * flag, saves the configuration for the viewer's workspace and redraws the viewer. Dispose removes
 * the same nine handlers through the same catcher, so it pairs with the registrations made during
 * construction.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;

using AppUiFramework.Exceptions;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui;
using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.DisplayOptions
{
    /// <summary>
    /// A DockPanel whose only child is the scroll viewer added at the end of BuildComponents;
    /// because a DockPanel fills its last child by default, the scroll area takes all the space the
    /// panel is given.
    /// </summary>
    internal class DisplayOptionsPanel : DockPanel
    {
        /// <summary>
        /// Accessors over the readonly check-box fields; only DisplayBranchesCheckBox differs in
        /// name from its field, returning mDisplayCheckBox.
        /// </summary>
        internal CheckBox DisplayBranchesCheckBox { get { return mDisplayCheckBox; } }
        internal CheckBox DisplayFullBranchNamesCheckBox { get { return mDisplayFullBranchNamesCheckBox; } }
        internal CheckBox DisplayMergeLinksCheckBox { get { return mDisplayMergeLinksCheckBox; } }
        internal CheckBox DisplayCrossBranchChangesetLinksCheckBox { get { return mDisplayCrossBranchChangesetLinksCheckBox; } }
        internal CheckBox DisplayLabelsCheckBox { get { return mDisplayLabelsCheckBox; } }
        internal CheckBox DisplayBranchTaskInfoCheckBox { get { return mDisplayBranchTaskInfoCheckBox; } }
        internal CheckBox DisplayUserAvatarCheckBox { get { return mDisplayUserAvatarCheckBox; } }
        internal CheckBox DisplayChangesetCommentsCheckBox { get { return mDisplayChangesetCommentsCheckBox; } }
        internal CheckBox DisplayChangesetNumbersCheckBox { get { return mDisplayChangesetNumbersCheckBox; } }

        /// <summary>
        /// The configuration object the click handlers write into and save; it is held by
        /// reference, so callers see every change a click makes.
        /// </summary>
        internal WorkspaceUIConfiguration Configuration { get { return mConfig; } }

        /// <summary>
        /// A field initializer runs before the constructor body, so the catcher already exists when
        /// BuildComponents registers the click handlers; Dispose must use this same instance to
        /// unregister them.
        /// </summary>
        private readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        internal DisplayOptionsPanel(
            BranchExplorerViewer brExViewer,
            WorkspaceUIConfiguration config)
        {
            // Both fields are used only when a box is clicked, so assigning them before
            // BuildComponents is not required for building but keeps every handler's dependencies
            // set before any click can arrive.
            mBrExViewer = brExViewer;
            mConfig = config;

            // The readonly fields themselves are passed as out arguments, which C# permits only
            // inside a constructor; BuildComponents therefore writes each field directly through
            // its parameter.
            BuildComponents(
                config,
                out mDisplayCheckBox,
                out mDisplayFullBranchNamesCheckBox,
                out mDisplayMergeLinksCheckBox,
                out mDisplayCrossBranchChangesetLinksCheckBox,
                out mDisplayLabelsCheckBox,
                out mDisplayBranchTaskInfoCheckBox,
                out mDisplayChangesetCommentsCheckBox,
                out mDisplayChangesetNumbersCheckBox,
                out mDisplayUserAvatarCheckBox);
        }

        /// <summary>
        /// Each UnsetClickEvent call names the same check box and handler method that SetClickEvent
        /// received in BuildComponents; a handler added there without a matching line here stays
        /// attached after Dispose.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mDisplayCheckBox, DisplayBranchesButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDisplayFullBranchNamesCheckBox, DisplayFullBranchNamesButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDisplayMergeLinksCheckBox, DisplayMergeLinksButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDisplayCrossBranchChangesetLinksCheckBox, DisplayCrossBranchChangesetLinksButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDisplayLabelsCheckBox,
                DisplayLabelsButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDisplayBranchTaskInfoCheckBox, DisplayBranchTaskInfoButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDisplayChangesetCommentsCheckBox, DisplayChangesetCommentsButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDisplayChangesetNumbersCheckBox, DisplayChangesetNumbersButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDisplayUserAvatarCheckBox, DisplayUserAvatarButton_Click);
        }

        void DisplayLabelsButton_Click(object sender, System.EventArgs e)
        {
            // IsChecked is a nullable bool, so GetValueOrDefault maps an indeterminate (null)
            // state to false: null stores false, true stores true.
            mConfig.DisplayOptions.DisplayLabels = mDisplayLabelsCheckBox.IsChecked.GetValueOrDefault();
            // The flag is set before Save so the saved configuration contains this click's change,
            // and Save runs before Redraw so the viewer redraws only after the configuration has
            // been persisted for the viewer's workspace.
            mConfig.Save(mBrExViewer.GetWorkspaceInfo());

            // Redraw repaints the explorer with the flag just stored; without it the change would
            // be saved but not shown until the next redraw.
            mBrExViewer.Redraw();
        }

        void DisplayBranchTaskInfoButton_Click(object sender, System.EventArgs e)
        {
            // Same pattern as the labels handler: the box's state, with null read as false,
            // becomes DisplayTaskInfoOnBranches before saving and redrawing.
            mConfig.DisplayOptions.DisplayTaskInfoOnBranches = mDisplayBranchTaskInfoCheckBox.IsChecked.GetValueOrDefault();
            mConfig.Save(mBrExViewer.GetWorkspaceInfo());

            mBrExViewer.Redraw();
        }

        void DisplayChangesetCommentsButton_Click(object sender, System.EventArgs e)
        {
            mConfig.DisplayOptions.DisplayChangesetComments = mDisplayChangesetCommentsCheckBox.IsChecked.GetValueOrDefault();
            mConfig.Save(mBrExViewer.GetWorkspaceInfo());

            mBrExViewer.Redraw();
        }

        void DisplayChangesetNumbersButton_Click(object sender, System.EventArgs e)
        {
            mConfig.DisplayOptions.DisplayChangesetNumbers = mDisplayChangesetNumbersCheckBox.IsChecked.GetValueOrDefault();
            mConfig.Save(mBrExViewer.GetWorkspaceInfo());

            mBrExViewer.Redraw();
        }

        void DisplayUserAvatarButton_Click(object sender, System.EventArgs e)
        {
            mConfig.DisplayOptions.DisplayUserAvatar = mDisplayUserAvatarCheckBox.IsChecked.GetValueOrDefault();
            mConfig.Save(mBrExViewer.GetWorkspaceInfo());

            mBrExViewer.Redraw();
        }

        void DisplayCrossBranchChangesetLinksButton_Click(object sender, System.EventArgs e)
        {
            // The assignment is split across two lines only for length; it follows the same
            // null-as-false rule as the other handlers.
            mConfig.DisplayOptions.DisplayCrossBranchChangesetLinks =
                mDisplayCrossBranchChangesetLinksCheckBox.IsChecked.GetValueOrDefault();
            mConfig.Save(mBrExViewer.GetWorkspaceInfo());

            mBrExViewer.Redraw();
        }

        void DisplayMergeLinksButton_Click(object sender, System.EventArgs e)
        {
            mConfig.DisplayOptions.DisplayMergeLinks = mDisplayMergeLinksCheckBox.IsChecked.GetValueOrDefault();
            mConfig.Save(mBrExViewer.GetWorkspaceInfo());

            mBrExViewer.Redraw();
        }

        void DisplayFullBranchNamesButton_Click(object sender, System.EventArgs e)
        {
            mConfig.DisplayOptions.DisplayFullBranchNames = mDisplayFullBranchNamesCheckBox.IsChecked.GetValueOrDefault();
            mConfig.Save(mBrExViewer.GetWorkspaceInfo());

            // This is the only handler that also clears the viewer's search results, and it does
            // so after saving and before the redraw, so the redraw runs with no search results
            // present.
            mBrExViewer.Search.ClearSearchResults();
            mBrExViewer.Redraw();
        }

        void DisplayBranchesButton_Click(object sender, System.EventArgs e)
        {
            // The branches box is stored in mDisplayCheckBox, and its state drives
            // DisplayOptions.DisplayBranches.
            mConfig.DisplayOptions.DisplayBranches = mDisplayCheckBox.IsChecked.GetValueOrDefault();
            mConfig.Save(mBrExViewer.GetWorkspaceInfo());

            mBrExViewer.Redraw();
        }

        /// <summary>
        /// Each of the nine boxes is built in the same order of steps: create with a localized
        /// label, fix its height, register the click handler, then copy its initial state from
        /// config. The boxes are then added to a left-aligned stack panel in that same order, so
        /// the order of the blocks below sets the on-screen order.
        /// </summary>
        void BuildComponents(
            WorkspaceUIConfiguration config,
            out CheckBox displayCheckBox,
            out CheckBox displayFullBranchNamesCheckBox,
            out CheckBox displayMergeLinksCheckBox,
            out CheckBox displayCrossBranchChangesetLinksCheckBox,
            out CheckBox displayLabelsCheckBox,
            out CheckBox displayBranchTaskInfoCheckBox,
            out CheckBox displayChangesetCommentsCheckBox,
            out CheckBox displayChangesetNumbersCheckBox,
            out CheckBox displayUserAvatarCheckBox)
        {
            displayCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.DisplayBranches));

            // Height and MinHeight are both set to CHECKBOX_HEIGHT, so each box is exactly 22
            // units tall: nine boxes plus the stack panel's 5-unit top and bottom margins give a
            // column 208 units high.
            displayCheckBox.Height = CHECKBOX_HEIGHT;
            displayCheckBox.MinHeight = CHECKBOX_HEIGHT;

            mEventExceptionsCatcher.SetClickEvent(
                displayCheckBox, DisplayBranchesButton_Click);

            // The initial state comes from the config parameter rather than mConfig; both refer to
            // the same object because the constructor stores that parameter.
            displayCheckBox.IsChecked = config.DisplayOptions.DisplayBranches;


            displayFullBranchNamesCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.DisplayFullBranchNames));

            displayFullBranchNamesCheckBox.Height = CHECKBOX_HEIGHT;
            displayFullBranchNamesCheckBox.MinHeight = CHECKBOX_HEIGHT;

            mEventExceptionsCatcher.SetClickEvent(
                displayFullBranchNamesCheckBox,
                DisplayFullBranchNamesButton_Click);

            // A stored false shows an unchecked box, so the first click checks it and the handler
            // then writes true back.
            displayFullBranchNamesCheckBox.IsChecked = config.DisplayOptions.DisplayFullBranchNames;

            displayMergeLinksCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.DisplayMergeLinks));

            displayMergeLinksCheckBox.Height = CHECKBOX_HEIGHT;
            displayMergeLinksCheckBox.MinHeight = CHECKBOX_HEIGHT;

            mEventExceptionsCatcher.SetClickEvent(
                displayMergeLinksCheckBox, DisplayMergeLinksButton_Click);

            displayMergeLinksCheckBox.IsChecked = config.DisplayOptions.DisplayMergeLinks;

            displayCrossBranchChangesetLinksCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.DisplayCrossBranchChangesetLinks));

            displayCrossBranchChangesetLinksCheckBox.Height = CHECKBOX_HEIGHT;
            displayCrossBranchChangesetLinksCheckBox.MinHeight = CHECKBOX_HEIGHT;

            mEventExceptionsCatcher.SetClickEvent(
                displayCrossBranchChangesetLinksCheckBox, DisplayCrossBranchChangesetLinksButton_Click);

            displayCrossBranchChangesetLinksCheckBox.IsChecked =
                config.DisplayOptions.DisplayCrossBranchChangesetLinks;

            displayLabelsCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.DisplayLabels));

            displayLabelsCheckBox.Height = CHECKBOX_HEIGHT;
            displayLabelsCheckBox.MinHeight = CHECKBOX_HEIGHT;

            mEventExceptionsCatcher.SetClickEvent(
                displayLabelsCheckBox,
                DisplayLabelsButton_Click);

            displayLabelsCheckBox.IsChecked = config.DisplayOptions.DisplayLabels;

            displayBranchTaskInfoCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.DisplayTaskInfoOnBranches));

            displayBranchTaskInfoCheckBox.Height = CHECKBOX_HEIGHT;
            displayBranchTaskInfoCheckBox.MinHeight = CHECKBOX_HEIGHT;

            mEventExceptionsCatcher.SetClickEvent(
                displayBranchTaskInfoCheckBox, DisplayBranchTaskInfoButton_Click);

            displayBranchTaskInfoCheckBox.IsChecked = config.DisplayOptions.DisplayTaskInfoOnBranches;

            displayChangesetCommentsCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.DisplayChangesetComments));

            displayChangesetCommentsCheckBox.Height = CHECKBOX_HEIGHT;
            displayChangesetCommentsCheckBox.MinHeight = CHECKBOX_HEIGHT;

            mEventExceptionsCatcher.SetClickEvent(
                displayChangesetCommentsCheckBox, DisplayChangesetCommentsButton_Click);

            displayChangesetCommentsCheckBox.IsChecked = config.DisplayOptions.DisplayChangesetComments;

            displayChangesetNumbersCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.DisplayChangesetNumbers));

            displayChangesetNumbersCheckBox.Height = CHECKBOX_HEIGHT;
            displayChangesetNumbersCheckBox.MinHeight = CHECKBOX_HEIGHT;

            mEventExceptionsCatcher.SetClickEvent(
                displayChangesetNumbersCheckBox, DisplayChangesetNumbersButton_Click);

            displayChangesetNumbersCheckBox.IsChecked = config.DisplayOptions.DisplayChangesetNumbers;

            displayUserAvatarCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.DisplayUserAvatar));

            displayUserAvatarCheckBox.Height = CHECKBOX_HEIGHT;
            displayUserAvatarCheckBox.MinHeight = CHECKBOX_HEIGHT;

            mEventExceptionsCatcher.SetClickEvent(
                displayUserAvatarCheckBox, DisplayUserAvatarButton_Click);

            displayUserAvatarCheckBox.IsChecked = config.DisplayOptions.DisplayUserAvatar;

            // Vertical Auto shows a scroll bar only when the panel is shorter than the 208-unit
            // column; horizontal Hidden never shows one, so labels wider than the panel are not
            // scrollable sideways.
            ScrollViewer scrollViewer = new ScrollViewer();
            scrollViewer.VerticalScrollBarVisibility =
                Avalonia.Controls.Primitives.ScrollBarVisibility.Auto;
            scrollViewer.HorizontalScrollBarVisibility =
                Avalonia.Controls.Primitives.ScrollBarVisibility.Hidden;

            StackPanel optionsStackPanel = new StackPanel();
            // This Thickness overload sets 10 units left and right and 5 units top and bottom.
            optionsStackPanel.Margin = new Thickness(10, 5);
            // Left alignment keeps the stack as wide as its widest label instead of stretching it
            // to the scroll viewer's width.
            optionsStackPanel.HorizontalAlignment = HorizontalAlignment.Left;

            optionsStackPanel.Children.Add(displayCheckBox);
            optionsStackPanel.Children.Add(displayFullBranchNamesCheckBox);
            optionsStackPanel.Children.Add(displayMergeLinksCheckBox);
            optionsStackPanel.Children.Add(displayCrossBranchChangesetLinksCheckBox);
            optionsStackPanel.Children.Add(displayLabelsCheckBox);
            optionsStackPanel.Children.Add(displayBranchTaskInfoCheckBox);
            optionsStackPanel.Children.Add(displayChangesetCommentsCheckBox);
            // The field used here is the same box as displayChangesetNumbersCheckBox, because the
            // out argument aliases mDisplayChangesetNumbersCheckBox and was assigned above.
            optionsStackPanel.Children.Add(mDisplayChangesetNumbersCheckBox);
            optionsStackPanel.Children.Add(displayUserAvatarCheckBox);

            // The stack panel becomes the scroll viewer's single content, and the scroll viewer is
            // then the panel's single child.
            scrollViewer.Content = optionsStackPanel;
            Children.Add(scrollViewer);
        }

        /// <summary>
        /// The nine boxes are written once, through the out parameters of BuildComponents during
        /// construction, and are never replaced afterwards.
        /// </summary>
        readonly CheckBox mDisplayCheckBox;
        readonly CheckBox mDisplayFullBranchNamesCheckBox;
        readonly CheckBox mDisplayMergeLinksCheckBox;
        readonly CheckBox mDisplayCrossBranchChangesetLinksCheckBox;
        readonly CheckBox mDisplayLabelsCheckBox;
        readonly CheckBox mDisplayBranchTaskInfoCheckBox;
        readonly CheckBox mDisplayChangesetCommentsCheckBox;
        readonly CheckBox mDisplayChangesetNumbersCheckBox;
        readonly CheckBox mDisplayUserAvatarCheckBox;
        readonly WorkspaceUIConfiguration mConfig;
        readonly BranchExplorerViewer mBrExViewer;

        /// <summary>
        /// The fixed row height used for both Height and MinHeight of every check box.
        /// </summary>
        const int CHECKBOX_HEIGHT = 22;
    }
}
