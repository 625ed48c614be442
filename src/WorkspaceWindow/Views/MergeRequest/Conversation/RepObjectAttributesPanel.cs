/*
 * Shows the attributes of the object under review, which is a branch or a changeset, inside a
 * bordered card with an Add button. The attribute list does the loading and editing: the panel
 * hands it the Add button and progress controls and forwards Refresh and Add clicks to it. The
 * constructor builds the controls and then loads the attributes for the reviewed object id.
 * Dispose clears the list and unhooks the button.
 */
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Avalonia.Controls;
using Avalonia.Media;

using Codice.CM.Common;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes;
using PlasticGui;
using PlasticGui.WorkspaceWindow;

using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation
{
    internal class RepObjectAttributesPanel : Border
    {
        internal RepObjectAttributesPanel(
            RepositorySpec repSpec,
            long reviewedObjectId,
            bool isBranch,
            IWorkspaceWindow workspaceWindow,
            Window window)
        {
            // The controls must exist before UpdateInfo runs, so construction comes first.
            // isBranch only picks the title text.
            BuildComponents(
                repSpec, isBranch, workspaceWindow, window, out mAttributesList, out mAddButton);

            mAttributesList.UpdateInfo(reviewedObjectId);
        }

        internal void Refresh()
        {
            mAttributesList.Refresh();
        }

        /// <summary>
        /// Clears the list before removing the click handler, using the same catcher instance that
        /// added it.
        /// </summary>
        internal void Dispose()
        {
            mAttributesList.Clear();

            mEventExceptionsCatcher.UnsetClickEvent(mAddButton, AddButton_Click);
        }

        void AddButton_Click(object sender, RoutedEventArgs e)
        {
            mAttributesList.AddAttribute();
        }

        void BuildComponents(
            RepositorySpec repSpec,
            bool isBranch,
            IWorkspaceWindow workspaceWindow,
            Window window,
            out RepObjectAttributesList attributesList,
            out Button addButton)
        {
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Normal);
            Margin = new Avalonia.Thickness(0, 0, 0, 20);
            // The bottom padding is 0 here, while the e-mail panel uses 10 on all vertical sides.
            Padding = new Avalonia.Thickness(20, 10, 20, 0);

            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.AppBackground);
            BorderThickness = new Avalonia.Thickness(1);

            MinWidth = 350;

            PlasticGui.PlasticLocalization.Name title = isBranch ?
                PlasticGui.PlasticLocalization.Name.ReviewableAttributesTitleForBranches :
                PlasticGui.PlasticLocalization.Name.ReviewableAttributesTitleForChangesets;

            TextBlock reviewAttributesTitle = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticGui.PlasticLocalization.GetString(title));
            reviewAttributesTitle.FontWeight = FontWeight.SemiBold;
            reviewAttributesTitle.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

            AppUiFramework.ControlBuilder.TextBlocks.AddH4Class(reviewAttributesTitle);

            addButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.AttributeAddButton));
            addButton.MinHeight = 25;
            addButton.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

            mEventExceptionsCatcher.SetClickEvent(addButton, AddButton_Click);

            // MinHeight 0 and a zero-height label keep the validation area from reserving room for
            // its message line. The label is still passed on as the message target of the progress
            // controls.
            var validationArea = new ValidationArea();
            validationArea.MinHeight = 0;

            validationArea.Label.Height = 0;

            PlasticGui.IProgressControls progressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label);

            // The list receives the Add button itself along with the progress controls, so it has
            // the button on hand; the panel's own handler only calls AddAttribute.
            attributesList = new RepObjectAttributesList(
                addButton,
                null,
                null,
                repSpec,
                progressControls,
                workspaceWindow,
                window);

            attributesList.Margin = new Avalonia.Thickness(0);

            DockPanel titlePanel = new DockPanel();
            titlePanel.AddChildren(
                null,
                reviewAttributesTitle,
                null,
                addButton,
                null);

            // The stack order is title row, then list, then validation area, with 10 units between
            // each.
            StackPanel stackPanel = new StackPanel();
            stackPanel.Spacing = 10;
            stackPanel.Children.Add(titlePanel);
            stackPanel.Children.Add(attributesList);
            stackPanel.Children.Add(validationArea);

            Child = stackPanel;
        }

        /// <summary>
        /// Hooks and unhooks AddButton_Click, so the same instance must serve both calls.
        /// </summary>
        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher = new AppUiFramework.Exceptions.EventExceptionsCatcher();

        readonly Button mAddButton;
        readonly RepObjectAttributesList mAttributesList;
    }
}
