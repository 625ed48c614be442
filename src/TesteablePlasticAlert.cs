/*
 * Finds the active message box whose text or title contains a given fragment, polling until it
 * appears, and then presses its buttons by their localized captions. GetTesteablePlasticAlert is
 * the only way to build an instance: it calls FindPlasticAlert, which repeatedly asks
 * GetActiveAlertFromMessage for the active dialog, and passes the MessageBox it finds to the
 * private constructor. Each Click method maps to one or two localization keys. ClickButton turns
 * the keys into captions, GetButton scans the dialog's button panel for a matching caption, and
 * TesteableHelper performs the click.
 */
using System;
using System.Linq;
using System.Threading;

using GuiTest.Interfaces.Plastic;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Testing;
using Avalonia.Controls;
using static PlasticGui.PlasticLocalization;

namespace PlasticAvalonia
{
    internal class TesteablePlasticAlert : ITesteablePlasticAlert
    {
        readonly TesteableHelper mHelper;
        readonly MessageBox mAlert;

        /// <summary>
        /// With 350 attempts and 100 ms between them, FindPlasticAlert waits about 35 seconds
        /// before it gives up.
        /// </summary>
        const int MAX_RETRIES = 350;
        const int SLEEP_INTERVAL = 100;

        public static TesteablePlasticAlert GetTesteablePlasticAlert(string message)
        {
            return new TesteablePlasticAlert(FindPlasticAlert(message));
        }

        public void ClickOkButton()
        {
            ClickButton(Name.OkButton);
        }

        public void ClickNoButton()
        {
            ClickButton(Name.NoButton);
        }

        public void ClickYesButton()
        {
            ClickButton(Name.YesButton);
        }

        public void ClickDeleteFromDiskButton()
        {
            // Two keys are passed so that the button is found whichever of the two captions the
            // dialog shows.
            ClickButton(Name.DeleteFromDisk, Name.DeleteFromDiskAlt);
        }

        public void ClickDoNoDeleteFromDiskButton()
        {
            ClickButton(Name.DoNotDeleteFromDisk, Name.DoNotDeleteFromDiskAlt);
        }

        public void ClickDeleteButton()
        {
            ClickButton(Name.DeleteButton);
        }

        public void ClickCancelButton()
        {
            ClickButton(Name.CancelButton);
        }

        public void ClickCloseButton()
        {
            ClickButton(Name.CloseButton);
        }

        public void ClickSwitchButton()
        {
            ClickButton(Name.Switch);
        }

        public void ClickUndoButton()
        {
            ClickButton(Name.UndoButton);
        }

        public void ClickApplyButton()
        {
            ClickButton(Name.ApplyButton);
        }

        public void ClickCheckinButton()
        {
            ClickButton(Name.CheckinButton);
        }

        public void ClickShelveButton()
        {
            ClickButton(Name.ShelveButton);
        }

        public void ClickMergeButton()
        {
            ClickButton(Name.MergeButton);
        }

        public void ClickViewChanges()
        {
            ClickButton(Name.ViewChanges);
        }

        public void ClickConfirmSwitch()
        {
            ClickButton(Name.ConfirmSwitch);
        }

        /// <summary>
        /// Keys are resolved through PlasticLocalization.GetString before matching, so the
        /// comparison is against the displayed, localized caption and not the key.
        /// </summary>
        void ClickButton(params Name[] titles)
        {
            Button button = GetButton(titles
                .Select(title => PlasticGui.PlasticLocalization.GetString(title))
                .ToArray());
            mHelper.ClickButton(button);
        }

        /// <summary>
        /// Every child of ButtonsPanel must be a Button whose Content is a TextBlock, or the casts
        /// throw. The scan does not stop at the first hit, so when several buttons match, the last
        /// one in panel order is returned. With no match, result stays null. The value is read
        /// after RunGuiAction returns.
        /// </summary>
        Button GetButton(params string[] titles)
        {
            Button result = null;

            GUIActionRunner.RunGuiAction(() =>
            {
                foreach (Button candidate in mAlert.ButtonsPanel.Children)
                {
                    foreach (string title in titles)
                    {
                        if (((TextBlock)candidate.Content).Text == title)
                            result = candidate;
                    }
                }
            });

            return result;
        }

        private static MessageBox FindPlasticAlert(string message)
        {
            // Each attempt checks the dialog that is active at that moment, so an alert that opens
            // late is still found; the exception is thrown only after every attempt misses.
            for (int i = 0; i < MAX_RETRIES; i++)
            {
                MessageBox alert = GetActiveAlertFromMessage(message);

                if (alert != null)
                    return alert;

                Thread.Sleep(SLEEP_INTERVAL);
            }

            throw new Exception(string.Format(
                "Unable to find an alert dialog containing '{0}'", message));
        }

        private static MessageBox GetActiveAlertFromMessage(string message)
        {
            MessageBox result = null;

            GUIActionRunner.RunGuiAction(() =>
            {
                // A dialog that is active but is not a MessageBox becomes null here and counts as
                // a miss.
                result = DialogHandler.GetActiveDialog() as MessageBox;

                // The match is a case-sensitive substring test on either Text or Title, so an
                // empty message accepts any active MessageBox.
                if (result != null && !result.Text.Contains(message) && !result.Title.Contains(message))
                {
                    result = null;
                }
            });
            return result;
        }

        private TesteablePlasticAlert(MessageBox alert)
        {
            mAlert = alert;
            mHelper = new TesteableHelper();
        }
    }
}
