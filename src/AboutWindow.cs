/*
 * Shows a modal dialog with the client's name, the version of the running assembly, the default
 * server from the client configuration and the configured user. ShowAsync builds the dialog, which
 * fills its content in the constructor, and awaits it until it closes. The only way out is the
 * close button, which closes with DialogResult.Ok.
 */
using System;
using System.Threading.Tasks;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.Client.Common;
using Codice.Utils;
using PlasticGui;

namespace PlasticAvalonia
{
    /// <summary>
    /// What the client is: its name, its version, and the server and user it works with.
    /// </summary>
    internal class AboutWindow : PlasticDialog
    {
        internal TextBlock VersionTextBlock { get { return mVersionTextBlock; } }
        internal TextBlock ServerTextBlock { get { return mServerTextBlock; } }
        internal Button CloseButton { get { return mCloseButton; } }

        /// <summary>
        /// The task completes only when the dialog closes; the result is ignored because the dialog
        /// offers nothing to choose.
        /// </summary>
        internal static async Task ShowAsync(string title, Window parentWindow)
        {
            AboutWindow window = new AboutWindow(title);

            await window.ShowDialog<DialogResult>(parentWindow);
        }

        AboutWindow(string title)
        {
            Title = title;
            Width = 420;

            BuildComponents();
        }

        void CloseButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Ok);
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.PlasticWorkspaceClient));

            mVersionTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                PlasticLocalization.Name.AboutVersion, ApplicationVersion.GetExecutingAssemblyVersion()));

            // The configured user is used when it is not null; only a null user falls back to the
            // operating system's user name, so an empty configured user is shown as it is.
            mServerTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                PlasticLocalization.Name.AboutServerAndUser,
                ClientConfig.Get().GetDefaultServer(),
                ClientConfig.Get().GetClientConfigData().User ?? Environment.UserName));

            AddComponents(mVersionTextBlock, mServerTextBlock);

            mCloseButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CloseButton));
            // Being both default and cancel, the close button answers Enter as well as Escape.
            mCloseButton.IsDefault = true;
            mCloseButton.IsCancel = true;
            // The click is wired through the exceptions catcher rather than directly to the
            // button's event.
            mEventExceptionsCatcher.SetClickEvent(mCloseButton, CloseButton_Click);

            AddButtons(mCloseButton);
        }

        TextBlock mVersionTextBlock;
        TextBlock mServerTextBlock;
        Button mCloseButton;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
