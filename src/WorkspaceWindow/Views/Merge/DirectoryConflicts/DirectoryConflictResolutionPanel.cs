/*
 * Builds the side panel where the user picks how to resolve one directory conflict in a merge,
 * then hands that choice to the merge view. The constructor asks DirectoryConflictResolutionInfo
 * for the conflict's texts and allowed actions. It lays out a title row (resolve button, optional
 * apply-to-next check box, hidden error text), an explanation of the source and destination
 * operations, and one radio button per action. Radio clicks and typing in the rename box keep the
 * rename box, check box and resolve button enabled or disabled to match the selected action and
 * the typed name. Clicking resolve passes the selected action, rename text and check box state to
 * MergeView.ResolveDirectoryConflict, and Dispose removes the handlers registered through the
 * shared EventExceptionsCatcher.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

using PlasticGui;
using PlasticGui.Help.Actions;
using PlasticGui.WorkspaceWindow.Merge;

using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;

using Codice.Client.BaseCommands.Merge;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge.DirectoryConflicts
{
    internal class DirectoryConflictResolutionPanel : DockPanel
    {
        internal Button ResolveDirectoryConflictButton { get { return mResolveDirectoryConflictButton; } }
        /// <summary>
        /// Null when none of the offered actions is Rename, because the text box is only created
        /// beside a Rename radio button.
        /// </summary>
        internal TextBox RenameEntry { get { return mRenameEntry; } }
        internal RadioButton[] RadioGroup { get { return mRadioButtons; } }
        /// <summary>
        /// Null when the panel was built with a pendingConflictsCount of zero or less, since
        /// CreateTitlePanel then skips the check box.
        /// </summary>
        internal CheckBox ApplyActionForNextConflictsButton { get { return mApplyActionForNextConflictsCheckBox; } }
        internal TextBlock ErrorTextBlock { get { return mErrorTextBlock; } }

        internal DirectoryConflictResolutionPanel(
            MergeChangeInfo conflict,
            int pendingConflictsCount,
            bool isCherrypickMerge,
            MergeView mergeView)
        {
            mConflict = conflict;
            mMergeView = mergeView;

            DirectoryConflictUserInfo conflictUserInfo;
            DirectoryConflictAction[] conflictActions;

            // Fills both out values. The length of the actions array sets how many radio buttons
            // are built, and its first entry starts selected.
            DirectoryConflictResolutionInfo.FromDirectoryConflict(
                conflict.GetMount(),
                conflict.DirectoryConflict,
                isCherrypickMerge,
                out conflictUserInfo,
                out conflictActions);

            // Must run after mConflict is set, because building the rename box reads mConflict to
            // propose a new item name.
            BuildComponents(
                conflictUserInfo,
                conflictActions,
                pendingConflictsCount);
        }

        /// <summary>
        /// Switches the resolve button, every radio button, and the rename box and check box when
        /// they exist, all on or all off together, without regard to which action is selected.
        /// </summary>
        internal void UpdateControlsEnablement(bool value)
        {
            mResolveDirectoryConflictButton.IsEnabled = value;

            if (mApplyActionForNextConflictsCheckBox != null)
                mApplyActionForNextConflictsCheckBox.IsEnabled = value;

            if (mRenameEntry != null)
                mRenameEntry.IsEnabled = value;

            Array.ForEach(mRadioButtons, r => r.IsEnabled = value);
        }

        /// <summary>
        /// Removes the handlers added in CreateTitlePanel and CreateResolutionPanel. The check box
        /// never had a handler, so there is nothing to remove for it.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                            mResolveDirectoryConflictButton,
                            ResolveDirectoryConflictButton_Click);

            if (mRenameEntry != null)
            {
                mEventExceptionsCatcher.UnsetObservableTextProperty(
                    mRenameEntry, RenameTextBox_TextChanged);
            }

            foreach (RadioButton button in mRadioButtons)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    button, RadioButton_Click);
            }
        }

        /// <summary>
        /// The rename value is an empty string unless Rename is selected. The apply-to-next flag is
        /// false when no check box exists.
        /// </summary>
        void ResolveDirectoryConflictButton_Click(object sender, RoutedEventArgs e)
        {
            mMergeView.ResolveDirectoryConflict(
                mConflict,
                GetSelectedAction(),
                GetRenameValue(),
                IsApplyActionForNextConflicts());
        }

        /// <summary>
        /// Reads the radio group after the click has moved the check. Re-running the text handler
        /// is needed because the resolve button depends on both the action and the name. For
        /// example, an empty name disables the button under Rename, and switching to another action
        /// re-enables it here.
        /// </summary>
        void RadioButton_Click(object sender, EventArgs e)
        {
            UpdateRenameEntryEnablement();
            UpdateApplyActionForNextConflictsCheckButtonEnablement();

            if (mRenameEntry != null)
                RenameTextBox_TextChanged(mRenameEntry.Text);
        }

        /// <summary>
        /// The resolve button stays disabled while Rename is selected and the typed name is
        /// invalid. The error text is hidden whenever there is no message.
        /// </summary>
        void RenameTextBox_TextChanged(string text)
        {
            // IsValidName reads mRenameEntry directly. Every call here comes from the rename box's
            // own text observer or from RadioButton_Click after a null check, so the box exists.
            // The text argument itself is not used.
            bool isValidName = IsValidName(out var errorMessage);
            // With any action other than Rename selected, the button is enabled whatever the name
            // holds.
            mResolveDirectoryConflictButton.IsEnabled = !IsActiveRename() || isValidName;

            if (mErrorTextBlock == null)
                return;

            mErrorTextBlock.Text = errorMessage;
            mErrorTextBlock.IsVisible = !string.IsNullOrEmpty(errorMessage);
        }

        /// <summary>
        /// Returns the ActionKind stored in the Tag of the first checked radio button, in array
        /// order. Skip is the fallback when none is checked.
        /// </summary>
        DirectoryConflictResolveActions GetSelectedAction()
        {
            foreach (RadioButton button in mRadioButtons)
            {
                if (!button.IsChecked.Value)
                {
                    continue;
                }

                return ((DirectoryConflictAction)button.Tag)
                    .ActionKind;
            }

            return DirectoryConflictResolveActions.Skip;
        }

        bool IsApplyActionForNextConflicts()
        {
            return mApplyActionForNextConflictsCheckBox != null &&
                    mApplyActionForNextConflictsCheckBox.IsChecked.Value;
        }

        bool IsActiveRename()
        {
            return GetSelectedAction() ==
                DirectoryConflictResolveActions.Rename;
        }

        /// <summary>
        /// Rejects an empty name and a name equal to the item's old name. For example, leaving the
        /// old name in the box gives the ResolveConflictCheckName message and false. Any other text
        /// passes and sets the message to null, which hides the error text.
        /// </summary>
        bool IsValidName(out string errorMessage)
        {
            if (string.IsNullOrEmpty(mRenameEntry.Text))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.ItemNameCanNotBeEmpty);
                return false;
            }

            if (mRenameEntry.Text == DirectoryConflictResolutionInfo
                    .GetOldItemName(mConflict.DirectoryConflict))
            {
                errorMessage = PlasticLocalization.GetString(
                    PlasticLocalization.Name.ResolveConflictCheckName);
                return false;
            }

            errorMessage = null;
            return true;
        }

        void UpdateRenameEntryEnablement()
        {
            if (mRenameEntry == null)
                return;

            mRenameEntry.IsEnabled = IsActiveRename();
        }

        /// <summary>
        /// While Rename is selected the box is disabled and also unchecked.
        /// IsApplyActionForNextConflicts therefore returns false for a Rename resolution unless
        /// something enables and checks the box again.
        /// </summary>
        void UpdateApplyActionForNextConflictsCheckButtonEnablement()
        {
            if (mApplyActionForNextConflictsCheckBox == null)
                return;

            mApplyActionForNextConflictsCheckBox.IsEnabled =
                !IsActiveRename();

            if (!mApplyActionForNextConflictsCheckBox.IsEnabled)
                mApplyActionForNextConflictsCheckBox.IsChecked = false;
        }

        /// <summary>
        /// Returns an empty string, not null, when another action is selected or no rename box
        /// exists.
        /// </summary>
        string GetRenameValue()
        {
            if (!IsActiveRename() || mRenameEntry == null)
                return string.Empty;

            return mRenameEntry.Text;
        }

        void BuildComponents(
            DirectoryConflictUserInfo conflictUserInfo,
            DirectoryConflictAction[] conflictActions,
            int pendingConflictsCount)
        {
            ClipToBounds = true;

            StackPanel mainPanel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                Margin = new Thickness(15),
            };

            StackPanel titlePanel = CreateTitlePanel(
                conflictUserInfo,
                pendingConflictsCount);

            Panel explanationPanel = CreateExplanationPanel(conflictUserInfo);
            StackPanel resolutionPanel = CreateResolutionPanel(conflictActions);

            explanationPanel.Margin = new Thickness(0, 20, 0, 0);
            resolutionPanel.Margin = new Thickness(0, 20, 0, 0);

            mainPanel.Children.Add(titlePanel);
            mainPanel.Children.Add(explanationPanel);
            mainPanel.Children.Add(resolutionPanel);

            Children.Add(mainPanel);
            // Must follow CreateTitlePanel, which creates the check box, and
            // CreateResolutionPanel, because IsActiveRename reads mRadioButtons. It sets the
            // starting state for the first action, which is the one checked.
            UpdateApplyActionForNextConflictsCheckButtonEnablement();
        }

        StackPanel CreateTitlePanel(
            DirectoryConflictUserInfo conflictUserInfo,
            int pendingConflictsCount)
        {
            StackPanel result = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
            };

            TextBlock label = TextBlocks.CreateTextBlock(
                conflictUserInfo.ConflictTitle);

            TextBlocks.AddH2Class(label);

            label.VerticalAlignment = VerticalAlignment.Center;

            UniformControlWidth.AdjustWidth(
                label,
                CONFLICT_TITLE_LABEL_MIN_WIDTH);

            mResolveDirectoryConflictButton =
                Buttons.CreatePrimaryButton(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ResolveItemButton));

            // The click is routed through mEventExceptionsCatcher so Dispose can detach the same
            // handler later.
            mEventExceptionsCatcher.SetClickEvent(
                            mResolveDirectoryConflictButton,
                            ResolveDirectoryConflictButton_Click);

            result.Children.Add(label);
            result.Children.Add(mResolveDirectoryConflictButton);

            // Uses the singular text when exactly one conflict is pending. Otherwise it uses the
            // plural text formatted with the count, so 3 gives the plural message with 3.
            if (pendingConflictsCount > 0)
            {
                mApplyActionForNextConflictsCheckBox = Checkboxes.CreateCheckBox(
                    pendingConflictsCount == 1 ?
                        PlasticLocalization.GetString(PlasticLocalization.Name.ApplySameActionForNextConflictWhenPossibleCheckButton) :
                        PlasticLocalization.GetString(PlasticLocalization.Name.ApplySameActionForNextConflictsWhenPossibleCheckButton, pendingConflictsCount));

                mApplyActionForNextConflictsCheckBox.VerticalAlignment = VerticalAlignment.Center;
                result.Children.Add(mApplyActionForNextConflictsCheckBox);
            }

            // Always created and starts hidden. RenameTextBox_TextChanged shows it only when the
            // name check produces a message.
            mErrorTextBlock = TextBlocks.CreateTextBlock();
            mErrorTextBlock.VerticalAlignment = VerticalAlignment.Center;
            TextBlocks.AddErrorClass(mErrorTextBlock);
            mErrorTextBlock.IsVisible = false;
            result.Children.Add(mErrorTextBlock);

            return result;
        }

        Panel CreateExplanationPanel(DirectoryConflictUserInfo conflictUserInfo)
        {
            StackPanel explanationPanel = new StackPanel()
            {
                Spacing = 5,
                Orientation = Orientation.Vertical
            };

            TextBlock explanationLabel = TextBlocks.CreateTextBlock(
                conflictUserInfo.ConflictExplanation);
            explanationLabel.Margin = new Thickness(0, 0, 0, 5);

            TextBlock changeSourceLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.SourceChangeIndicator));
            changeSourceLabel.FontWeight = FontWeight.Bold;

            TextBlock changeDestinationLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DestinationChangeIndicator));
            changeDestinationLabel.FontWeight = FontWeight.Bold;

            // Gives the source and destination captions a single width so the two operation texts
            // line up in one column.
            UniformControlWidth.MakeUniformWidths(
                new TextBlock[]
                {
                    changeSourceLabel,
                    changeDestinationLabel
                });

            TextBlock changeSourceOperationLabel = TextBlocks.CreateTextBlock(
                conflictUserInfo.SourceOperation);

            TextBlock changeDestinationOperationLabel = TextBlocks.CreateTextBlock(
                conflictUserInfo.DestinationOperation);

            Panel changeSourceOperationPanel = CreateOperationPanel(
                changeSourceLabel,
                changeSourceOperationLabel);

            Panel changeDestinationOperationPanel = CreateOperationPanel(
                changeDestinationLabel,
                changeDestinationOperationLabel);

            changeSourceOperationPanel.Margin = new Thickness(20, 0, 0, 0);
            changeDestinationOperationPanel.Margin = new Thickness(20, 5, 0, 0);

            explanationPanel.Children.Add(explanationLabel);
            explanationPanel.Children.Add(changeSourceOperationPanel);
            explanationPanel.Children.Add(changeDestinationOperationPanel);

            return explanationPanel;
        }

        StackPanel CreateResolutionPanel(DirectoryConflictAction[] conflictActions)
        {
            StackPanel croppedResolutionPanel = new StackPanel()
            {
                Orientation = Orientation.Vertical
            };

            TextBlock resolutionLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ResolveConflictResolution));
            resolutionLabel.Margin = new Thickness(0, 0, 0, 5);
            // Indexes match conflictActions, so mRadioButtons[0] belongs to the first action.
            mRadioButtons = new RadioButton[conflictActions.Length];

            StackPanel resolutionPanel = new StackPanel()
            {
                Orientation = Orientation.Vertical
            };

            resolutionPanel.Margin = new Thickness(20, 0, 0, 0);

            for (int i = 0; i < conflictActions.Length; i++)
            {
                RadioButton resolutionRadioButton =
                    Buttons.CreateRadioButton(conflictActions[i].ActionText);
                // The Tag is how GetSelectedAction gets from a checked button back to its action
                // kind.
                resolutionRadioButton.Tag = conflictActions[i];
                // Only the first action starts checked, so GetSelectedAction initially returns
                // conflictActions[0].ActionKind.
                resolutionRadioButton.IsChecked = i == 0;
                // A shared group name makes checking one button uncheck the others in the panel.
                resolutionRadioButton.GroupName = RADIO_GROUP_NAME;
                mEventExceptionsCatcher.SetClickEvent(
                    resolutionRadioButton, RadioButton_Click);

                mRadioButtons[i] = resolutionRadioButton;

                StackPanel horzPanel = new StackPanel()
                {
                    Spacing = 5,
                    Orientation = Orientation.Horizontal
                };

                horzPanel.Children.Add(resolutionRadioButton);

                if (conflictActions[i].ActionKind ==
                    DirectoryConflictResolveActions.Rename)
                {
                    mRenameEntry = TextBoxes.CreateTextBox();
                    mRenameEntry.MinWidth = RENAME_ENTRY_MIN_WIDTH;
                    mRenameEntry.MaxWidth = RENAME_ENTRY_MAX_WIDTH;
                    mRenameEntry.Padding = new Thickness(6, 0, 6, 0);

                    // Starts with a proposed new name built from the conflict and
                    // DEFAULT_RENAME_SUFFIX, not the old name, which IsValidName would reject.
                    mRenameEntry.Text = DirectoryConflictResolutionInfo
                        .GetProposeNewItemName(
                            mConflict.DirectoryConflict,
                            DEFAULT_RENAME_SUFFIX);

                    // The observer calls RenameTextBox_TextChanged with the box's text, which
                    // revalidates the name and updates the resolve button and error text.
                    mEventExceptionsCatcher.SetObservableTextProperty(
                        mRenameEntry, RenameTextBox_TextChanged);

                    horzPanel.Children.Add(mRenameEntry);
                }

                resolutionPanel.Children.Add(horzPanel);
            }

            croppedResolutionPanel.Children.Add(resolutionLabel);
            croppedResolutionPanel.Children.Add(resolutionPanel);

            return croppedResolutionPanel;
        }

        static Panel CreateOperationPanel(
            TextBlock titleTextBlock, TextBlock operationTextBlock)
        {
            StackPanel operationPanel = new StackPanel()
            {
                Spacing = 5,
                Orientation = Orientation.Horizontal
            };

            operationPanel.Children.Add(titleTextBlock);
            operationPanel.Children.Add(operationTextBlock);
            return operationPanel;
        }

        Button mResolveDirectoryConflictButton;
        MergeChangeInfo mConflict;
        /// <summary>
        /// Built in CreateResolutionPanel, in the same order as the actions array.
        /// GetSelectedAction and the enablement methods all walk it.
        /// </summary>
        RadioButton[] mRadioButtons;
        TextBox mRenameEntry;
        TextBlock mErrorTextBlock;
        CheckBox mApplyActionForNextConflictsCheckBox;

        readonly MergeView mMergeView;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const double CONFLICT_TITLE_LABEL_MIN_WIDTH = 250f;
        const double RENAME_ENTRY_MIN_WIDTH = 100;
        const double RENAME_ENTRY_MAX_WIDTH = 500;
        const string RADIO_GROUP_NAME = "radio-group";
        const string DEFAULT_RENAME_SUFFIX = "dst";
    }
}
