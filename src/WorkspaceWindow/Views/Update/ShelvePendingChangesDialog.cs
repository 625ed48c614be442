/*
 * Shows a modal choice between shelving pending changes before a switch and bringing them to the
 * destination. ConfirmContinue builds the dialog, shows it synchronously and translates the close
 * result: Ok means bring, Abort means shelve, and anything else means cancelled. The Switch
 * handler picks Ok or Abort from the checked radio button. When shelving is chosen and the caller
 * asked for the overwrite warning, it first asks for confirmation. The radio handlers toggle the
 * warning panel. BuildComponents creates all controls once and fills the readonly fields through
 * out parameters, and Dispose detaches the handlers it attached.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using PlasticGui;
using Codice.Client.Commands;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    internal class ShelvePendingChangesDialog : PlasticDialog, IDisposable
    {
        internal static ShelvePendingChangesAction ConfirmContinue(
            Window window, string srcObject, string dstObject, bool canBringPendingChanges,
            bool warnOverwriteExistingShelves)
        {
            using (ShelvePendingChangesDialog dialog = new ShelvePendingChangesDialog(
                    srcObject, dstObject, canBringPendingChanges, warnOverwriteExistingShelves))
            {
                // Blocks until the dialog closes; SwitchButton_Clicked closes it with Ok or Abort,
                // and CancelButton_Clicked closes it with Cancel.
                DialogResult result = dialog.ShowDialogSync<DialogResult>(window);

                if (result == DialogResult.Ok)
                    return ShelvePendingChangesAction.BringPendingChanges;

                if (result == DialogResult.Abort)
                    return ShelvePendingChangesAction.Shelve;

                // Cancel, and every other result besides Ok and Abort, ends here.
                return ShelvePendingChangesAction.Cancelled;
            }
        }

        /// <summary>
        /// Detaches the handlers that BuildComponents attached; both radio indexes exist because
        /// the group is built from exactly two texts.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mSwitchButton, SwitchButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCancelButton, CancelButton_Clicked);
            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(
                mRadioButtonGroup.RadioButtons[0], RadioButton_CheckedChanged);
            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(
                mRadioButtonGroup.RadioButtons[1], RadioButton_CheckedChanged);
        }

        void SwitchButton_Clicked(object sender, EventArgs e)
        {
            // Index 0 is the shelve option. When the overwrite warning is on and shelving is
            // selected, a declined confirmation returns here and leaves this dialog open for
            // another choice.
            if (mWarnOverwriteExistingShelves &&
                mRadioButtonGroup.GetCheckedRadioButtonIndex() == 0 &&
                !AskForOverwriteConfirmation())
                return;

            // Shelving closes with Abort, which ConfirmContinue maps to Shelve; any other index
            // closes with Ok, which maps to BringPendingChanges.
            if (mRadioButtonGroup.GetCheckedRadioButtonIndex() == 0)
            {
                Close(DialogResult.Abort);
                return;
            }

            Close(DialogResult.Ok);
        }

        bool AskForOverwriteConfirmation()
        {
            // Uses this dialog as the owner, Cancel as the second button text and Ok as the
            // default; the method returns true only for an Ok answer.
            AppUiFramework.DialogResult answer = AppUiFramework.Controls.MessageBox.ShowCustomMessage(
                this,
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ConfirmOverwriteExistingShelvedChangesDialogTitle),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ConfirmOverwriteExistingShelvedChangesDialogMessage),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ConfirmOverwriteExistingShelvedChangesDialogDetail),
                null,
                PlasticLocalization.GetString(PlasticLocalization.Name.BtnCancel),
                AppUiFramework.Controls.MessageBoxIcon.Warning,
                DialogResult.Ok);

            return answer == DialogResult.Ok;
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void RadioButton_CheckedChanged(object sender, RoutedEventArgs e)
        {
            // mWarningPanel is only created when warnings are on, so this early return also keeps
            // the handler away from the null field.
            if (!mWarnOverwriteExistingShelves)
                return;

            // The warning shows only while the shelve option at index 0 is checked; selecting the
            // bring option hides it.
            mWarningPanel.IsVisible = mRadioButtonGroup.GetCheckedRadioButtonIndex() == 0;
        }

        void BuildComponents(
            string srcObject,
            string dstObject,
            bool canBringPendingChanges,
            bool warnOverwriteExistingShelves,
            out Button switchButton, out Button cancelButton,
            out RadioButtonGroup radioButtonGroup, out Panel warningPanel)
        {
            string uid = "ShelveAndSwitchRadioGroup";

            // The order of this list fixes the radio indexes used elsewhere: 0 shelves the changes
            // of srcObject, and 1 brings them to dstObject.
            List<string> radioButtonsTexts = new List<string>();

            radioButtonsTexts.Add(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ShelvePendingChangesAction,
                    srcObject));

            radioButtonsTexts.Add(PlasticLocalization.GetString(
                    PlasticLocalization.Name.BringPendingChangesAction,
                    dstObject));

            radioButtonGroup = ControlBuilder.Buttons.CreateRadioButtonGroup(
                uid, radioButtonsTexts, TextTrimming.CharacterEllipsis);
            radioButtonGroup.RadioButtons[0].FontWeight = FontWeight.DemiBold;
            radioButtonGroup.RadioButtons[1].FontWeight = FontWeight.DemiBold;

            mEventExceptionsCatcher.SetIsCheckedChangedEvent(
                radioButtonGroup.RadioButtons[0], RadioButton_CheckedChanged);
            mEventExceptionsCatcher.SetIsCheckedChangedEvent(
                radioButtonGroup.RadioButtons[1], RadioButton_CheckedChanged);

            // When the caller says changes cannot be brought, the second option is disabled so the
            // user cannot select it; the shelve option stays available.
            if (!canBringPendingChanges)
                radioButtonGroup.RadioButtons[1].IsEnabled = false;

            switchButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Switch));
            // Enter triggers Switch through IsDefault, and Escape triggers Cancel through IsCancel
            // on the button below.
            switchButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(switchButton, SwitchButton_Clicked);

            cancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.BtnCancel));
            cancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(cancelButton, CancelButton_Clicked);

            Image image = CreateImage();
            image.VerticalAlignment = VerticalAlignment.Top;

            StackPanel radioButtonsPanel = new StackPanel();

            TextBlock messageText = ControlBuilder.TextBlocks.CreateMultilineTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ShelveOrBringChangesMessage));

            messageText.Margin = ControlBuilder.Margin.DefaultBottom * 2;
            radioButtonsPanel.Children.Add(messageText);

            radioButtonsPanel.Children.Add(
               CreateRadioButtonAndExplanation(
                   radioButtonGroup.RadioButtons[0],
                   PlasticLocalization.GetString(
                        PlasticLocalization.Name.ShelveAndSwitchExplanation)));

            radioButtonsPanel.Children.Add(
                CreateRadioButtonAndExplanation(
                    radioButtonGroup.RadioButtons[1],
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.DoNotShelveAndSwitchExplanation)));

            // Stays null when no warning is requested; RadioButton_CheckedChanged checks the flag
            // before touching it.
            warningPanel = null;

            if (warnOverwriteExistingShelves)
            {
                warningPanel = CreateOverwriteExistingShelvesWarningPanel();
                warningPanel.Margin = ControlBuilder.Margin.DefaultTop * 2;
                radioButtonsPanel.Children.Add(warningPanel);
            }

            DockPanel result = new DockPanel();
            result.AddChildren(
                null,
                image,
                radioButtonsPanel,
                null);

            AddComponents(result);
            // mSwitchButton and mCancelButton already hold the new buttons here, because the
            // constructor passes those fields as the out arguments and the parameters alias them.
            AddButtons(mSwitchButton, mCancelButton);
        }

        Panel CreateOverwriteExistingShelvesWarningPanel()
        {
            StackPanel result = new StackPanel();

            result.Orientation = Orientation.Horizontal;
            result.Spacing = 5;

            // A warning icon in the theme's warning foreground at size 20, placed beside the
            // smaller-font text with 5 units of spacing.
            Image image = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(
                    PlasticImages.Name.Warn,
                    AppUiFramework.Theme.ThemeBrushes.Name.WarningForeground),
                20);

            TextBlock warningText = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.OverwriteExistingShelvedChanges));

            warningText.VerticalAlignment = VerticalAlignment.Center;
            warningText.FontSize = AppUiFramework.Theme.ThemeFontSizes.GetFontSize(
                AppUiFramework.Theme.ThemeFontSizes.Name.Smaller);

            result.Children.Add(image);
            result.Children.Add(warningText);

            return result;
        }

        static Image CreateImage()
        {
            PlasticImages.Name imageName = PlasticImages.Name.ShelvedChangesDialog;

            Image result = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(imageName));
            // Sized 48 by 48, with a 20-unit right margin that separates it from the content that
            // follows.
            result.Width = result.Height = 48;

            result.Margin = new Thickness(0, 0, 20, 0);

            return result;
        }

        static Panel CreateRadioButtonAndExplanation(
            RadioButton radioButton, string explanationText)
        {
            StackPanel result = new StackPanel();

            // Clears any minimum height so the row is only as tall as its content.
            radioButton.MinHeight = 0;

            TextBlock textBlock = ControlBuilder.TextBlocks.CreateDescriptionTextBlock(
                explanationText);

            // The explanation is indented 25 units and wraps within the dialog width instead of
            // being trimmed.
            textBlock.Margin = new Thickness(25, 0, 0, 0);
            textBlock.TextWrapping = TextWrapping.Wrap;

            result.Margin = ControlBuilder.Margin.DefaultBottom * 2;

            result.Children.Add(radioButton);
            result.Children.Add(textBlock);

            return result;
        }

        readonly bool mWarnOverwriteExistingShelves;

        readonly Button mSwitchButton;
        readonly Button mCancelButton;
        readonly RadioButtonGroup mRadioButtonGroup;
        readonly Panel mWarningPanel;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        const int DIALOG_WIDTH = 540;

        ShelvePendingChangesDialog(
            string srcObject,
            string dstObject,
            bool canBringPendingChanges,
            bool warnOverwriteExistingShelves)
        {
            // Stored for the click and checked-changed handlers; BuildComponents receives the same
            // flag through its parameter.
            mWarnOverwriteExistingShelves = warnOverwriteExistingShelves;

            Title = PlasticLocalization.GetString(
                PlasticLocalization.Name.ShelvedChangesDialogTitle);

            Width = DIALOG_WIDTH;

            // The fields are readonly, so they are assigned here through out arguments; the
            // handlers and Dispose use them after construction.
            BuildComponents(
                srcObject, dstObject, canBringPendingChanges, warnOverwriteExistingShelves,
                out mSwitchButton,
                out mCancelButton,
                out mRadioButtonGroup,
                out mWarningPanel);
        }
    }
}
