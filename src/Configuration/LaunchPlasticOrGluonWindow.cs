/*
 * Collects a server and a user from the first window a new user sees, configures the client with
 * them and opens the home window. The fields start with a local server and the operating system's
 * user name. Continue trims both values and refuses empty ones with an error in the validation
 * area. Otherwise it runs the configuration in the background through a thread waiter. When that
 * finishes, a failure shows its message and leaves the dialog open; a success opens the home
 * window and then closes the dialog with DialogResult.Ok.
 */
using System;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using PlasticGui;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Configuration
{
    /// <summary>
    /// The first window a new user sees: it asks for the server and the user, configures the
    /// client with them and opens the client's home.
    /// </summary>
    internal class LaunchPlasticOrGluonWindow : PlasticDialog
    {
        internal TextBox ServerEntry { get { return mServerEntry; } }
        internal TextBox UserEntry { get { return mUserEntry; } }
        internal Button ContinueButton { get { return mContinueButton; } }
        /// <summary>
        /// Only valid after BuildComponents, because that is where the progress controls are
        /// created.
        /// </summary>
        internal TextBox NotificationLabel { get { return mProgressControls.NotificationLabel; } }

        internal LaunchPlasticOrGluonWindow(LaunchWindow.IWindowHandler windowHandler)
        {
            mWindowHandler = windowHandler;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.WelcomeTitle);
            Width = 560;

            BuildComponents();
        }

        void ContinueButton_Click(object sender, EventArgs e)
        {
            // The null-conditional keeps a null Text from throwing; trimming turns a value of only
            // spaces into an empty one, which the next check rejects.
            string server = mServerEntry.Text?.Trim();
            string user = mUserEntry.Text?.Trim();

            if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(user))
            {
                mProgressControls.ShowError(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EmptyNameError));
                return;
            }

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            // The first delegate does the configuring; the second runs once it finishes and reads
            // any exception from the waiter.
            waiter.Execute(
                () => ClientConfig.Configure(server, user),
                () =>
                {
                    // On failure the dialog stays open with the message shown, so the user can
                    // correct the values and try again.
                    if (waiter.Exception != null)
                    {
                        mProgressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    // The home window is opened before this dialog closes.
                    mWindowHandler.OpenHome(TraceTimer.Span.Empty);
                    Close(DialogResult.Ok);
                });
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.WelcomeTitle));
            SetExplanation(PlasticLocalization.GetString(PlasticLocalization.Name.WelcomeExplanation));

            // The server field starts as "local" and the user field as the operating system's user
            // name.
            mServerEntry = ControlBuilder.TextBoxes.CreateTextBox(DEFAULT_SERVER);
            mUserEntry = ControlBuilder.TextBoxes.CreateTextBox(Environment.UserName);

            AddComponents(
                EntriesPacker.CreateEntriesHPanel(LABEL_WIDTH,
                    ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.WelcomeServerLabel)),
                    mServerEntry),
                EntriesPacker.CreateEntriesHPanel(LABEL_WIDTH,
                    ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.WelcomeUserLabel)),
                    mUserEntry));

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mContinueButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.WelcomeContinueButton));
            mContinueButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mContinueButton, ContinueButton_Click);

            AddButtons(mContinueButton);

            // Built last because it needs the validation area's progress bar and label as well as
            // the continue button.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label, mContinueButton);
        }

        TextBox mServerEntry;
        TextBox mUserEntry;
        Button mContinueButton;
        ProgressControlsForDialogs mProgressControls;

        readonly LaunchWindow.IWindowHandler mWindowHandler;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const string DEFAULT_SERVER = "local";
        /// <summary>
        /// Width given to the label column of each entry row, so both entry boxes line up.
        /// </summary>
        const int LABEL_WIDTH = 80;
    }
}
