/*
 * Shows one issue-tracker task as a read-only card: a details column of labelled, selectable
 * fields (id, owner, status, title), a column of two icon buttons, and a separator with a
 * multiline description box. The constructor stores the task, the open flag and the operations
 * object, then BuildComponents creates every control, and the getters expose those controls. The
 * delete button removes the panel from its parent Panel and unhooks both click handlers. The open
 * button forwards the task id to ITasksViewOperations.OpenTaskExternally. Click handlers are
 * attached and detached through one EventExceptionsCatcher that is held for the panel's lifetime.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using Codice.Client.IssueTracker;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges.IssueTrackers;
using Button = Avalonia.Controls.Button;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.IssueTrackers
{
    internal class LinkedTaskPanel : DockPanel
    {
        internal PlasticTask Task { get { return mPlasticTask; } }
        internal bool IsMarkAsOpen { get { return mIsMarkAsOpen; } }
        internal Button OpenTaskInBrowserButton { get { return mOpenTaskInBrowserButton; } }
        internal Button DeleteTaskButton { get { return mDeleteTaskButton; } }
        internal TextBox TitleTextView { get { return mTitleTextField; } }
        internal TextBox DescriptionTextView { get { return mDescriptionTextBox; } }
        internal TextBox StatusTextView { get { return mStatusTextField; } }
        internal TextBox OwnerTextView { get { return mOwnerTextField; } }

        internal LinkedTaskPanel(
            PlasticTask task, bool markAsOpen, ITasksViewOperations tasksViewOperations)
        {
            mPlasticTask = task;
            mIsMarkAsOpen = markAsOpen;
            mTasksViewOperations = tasksViewOperations;

            BuildComponents();
        }

        /// <summary>
        /// Detaches both click handlers through the same catcher that attached them in
        /// AddRightButtonsPanel. The constructor always builds the buttons, so both fields are set
        /// by the time this runs.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteTaskButton, DeleteTaskButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mOpenTaskInBrowserButton, OpenTaskInBrowserButton_Click);
        }

        /// <summary>
        /// Removes this panel from its container and then disposes it. If Parent is null, the
        /// removal is skipped but the handlers are still detached. A parent that is not a Panel
        /// makes the cast throw before Dispose runs.
        /// </summary>
        void DeleteTaskButton_Click(object sender, EventArgs e)
        {
            ((Panel)Parent)?.Children.Remove(this);
            Dispose();
        }

        void OpenTaskInBrowserButton_Click(object sender, EventArgs e)
        {
            // Only the task id is handed over; opening the task is left entirely to the operations
            // object.
            mTasksViewOperations.OpenTaskExternally(mPlasticTask.Id);
        }

        void BuildComponents()
        {
            Margin = new Thickness(0, 5);

            mDescriptionTextBox = TextBoxes.CreateTextBoxMultiline(string.Empty);
            mDescriptionTextBox.Margin = new Thickness(5, 0, 0, 0);
            mDescriptionTextBox.Text = mPlasticTask.Description;
            // The box is read-only and has a transparent caret, so the description can be selected
            // but shows no insertion point. The fixed 100-unit height keeps a long description
            // from growing the panel.
            mDescriptionTextBox.IsReadOnly = true;
            mDescriptionTextBox.CaretBrush = Brushes.Transparent;
            mDescriptionTextBox.Height = 100;

            Control horizontalSeparator = Separators.CreateHorizontalSeparator();
            horizontalSeparator.Margin = new Thickness(0, 10, 0, 0);

            // The helper receives the details panel, then the buttons panel, then the separator
            // and description box as a separate group. Where each group goes inside this DockPanel
            // is decided by that helper.
            this.AddChildren(null, null,
                CreateDetailsPanel(),
                new Control[] { AddRightButtonsPanel() },
                new Control[] { horizontalSeparator, mDescriptionTextBox });
        }

        Panel CreateDetailsPanel()
        {
            StackPanel dataDetails = new StackPanel();

            TextBlock idLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.TaskID));

            TextBlock ownerLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Owner));

            TextBlock statusLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Status));

            TextBlock titleLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Title));

            TextBlock descriptionLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Description));

            // Values use TextBoxes rather than TextBlocks so their text can be selected. The id
            // box stays local because no getter exposes it.
            TextBox idText = TextBoxes.CreateSelectableLabel(mPlasticTask.Id);
            mOwnerTextField = TextBoxes.CreateSelectableLabel(mPlasticTask.Owner);
            mStatusTextField = TextBoxes.CreateSelectableLabel(mPlasticTask.Status);
            mTitleTextField = TextBoxes.CreateSelectableLabel(mPlasticTask.Title);

            // Zeroing MinHeight overrides any minimum the helper applied, so each row shrinks to
            // the height of its text.
            idText.MinHeight = 0;
            mOwnerTextField.MinHeight = 0;
            mStatusTextField.MinHeight = 0;
            mTitleTextField.MinHeight = 0;

            dataDetails.Children.Add(AddRow(idLabel, idText));
            dataDetails.Children.Add(AddRow(ownerLabel, mOwnerTextField));
            dataDetails.Children.Add(AddRow(statusLabel, mStatusTextField));
            dataDetails.Children.Add(AddRow(titleLabel, mTitleTextField));
            // The description row has only a label, because AddRow skips a null field. The
            // description text itself is shown in mDescriptionTextBox, built in BuildComponents.
            dataDetails.Children.Add(AddRow(descriptionLabel, null));

            return dataDetails;
        }

        Panel AddRightButtonsPanel()
        {
            StackPanel rightButtons = new StackPanel();

            // Both buttons are icon-only: the caption is empty and the content is replaced by an
            // image, 12 units for delete and 17 for open-in-browser. Each button is BUTTONS_WIDTH
            // wide and aligned right.
            mDeleteTaskButton = Buttons.CreateButton(string.Empty);
            mDeleteTaskButton.Content =
                Images.CreateImage(
                    AppUiFramework.PlasticImages.GetImage(AppUiFramework.PlasticImages.Name.MergeLinkDelete), 12);
            mDeleteTaskButton.Width = BUTTONS_WIDTH;
            mDeleteTaskButton.HorizontalAlignment = HorizontalAlignment.Right;
            ToolTip.SetTip(mDeleteTaskButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteTask));
            // The handler is registered through mEventExceptionsCatcher so that Dispose can remove
            // it with UnsetClickEvent on the same instance.
            mEventExceptionsCatcher.SetClickEvent(mDeleteTaskButton, DeleteTaskButton_Click);

            mOpenTaskInBrowserButton = Buttons.CreateButton(string.Empty);
            mOpenTaskInBrowserButton.Content =
                Images.CreateImage(
                    AppUiFramework.PlasticImages.GetImage(AppUiFramework.PlasticImages.Name.OpenInBrowser), 17);
            mOpenTaskInBrowserButton.Width = BUTTONS_WIDTH;
            mOpenTaskInBrowserButton.HorizontalAlignment = HorizontalAlignment.Right;
            ToolTip.SetTip(mOpenTaskInBrowserButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenTaskInBrowser));
            mEventExceptionsCatcher.SetClickEvent(mOpenTaskInBrowserButton, OpenTaskInBrowserButton_Click);

            // Delete is added first, so it sits above the open button in this vertical StackPanel.
            rightButtons.Children.Add(mDeleteTaskButton);
            rightButtons.Children.Add(mOpenTaskInBrowserButton);

            return rightButtons;
        }

        /// <summary>
        /// Builds one labelled row: the label gets the H5 class and 5-unit side margins and is
        /// docked left. The field is added last, so it fills the remaining width, because a
        /// DockPanel fills with its last child by default. A null field yields a label-only row.
        /// </summary>
        Panel AddRow(TextBlock label, TextBox field)
        {
            DockPanel fieldRow = new DockPanel();

            label.VerticalAlignment = VerticalAlignment.Center;
            label.Margin = new Thickness(5, 0);

            TextBlocks.AddH5Class(label);

            DockPanel.SetDock(label, Dock.Left);

            fieldRow.Margin = new Thickness(0, 0, 0, 5);

            fieldRow.Children.Add(label);
            if (field != null)
                fieldRow.Children.Add(field);

            return fieldRow;
        }

        TextBox mDescriptionTextBox;
        Button mDeleteTaskButton;
        Button mOpenTaskInBrowserButton;
        TextBox mOwnerTextField;
        TextBox mStatusTextField;
        TextBox mTitleTextField;

        /// <summary>
        /// Shared by both icon buttons, so the right column stays 30 units wide.
        /// </summary>
        const int BUTTONS_WIDTH = 30;

        readonly PlasticTask mPlasticTask;
        readonly bool mIsMarkAsOpen;
        readonly ITasksViewOperations mTasksViewOperations;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
