/*
 * Asks the user to pick one user or group of a server in a modal dialog and returns it. Select
 * builds the dialog and blocks in ShowDialogSync. The popup's listener callback stores the first
 * checked entry in mSelected and closes with OK, so Select reads mSelected only after the dialog
 * is gone. Cancel closes without setting it, which leaves the result null.
 */
using System.Linq;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.ControlBuilder;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Security;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    /// <summary>
    /// Asks for one user or group of the server: the first one checked in the list closes the
    /// dialog with it.
    /// </summary>
    internal class SelectUserGroupDialog : PlasticDialog, SelectUserGroupPopup.IListener
    {
        /// <summary>
        /// Null when the dialog is cancelled.
        /// </summary>
        internal static UserGroupData Select(string server, bool bIsGroupOnly, Window parentWindow)
        {
            SelectUserGroupDialog dialog = new SelectUserGroupDialog(server);
            // Returns only once Close has run, from either the cancel button or the first checked
            // entry.
            dialog.ShowDialogSync<DialogResult>(parentWindow);
            return dialog.mSelected;
        }

        SelectUserGroupDialog(string server)
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.SelectUserOrGroupTitle));

            mPopup = new SelectUserGroupPopup(server, this);
            mPopup.Height = 300;
            mPopup.Width = 350;
            AddComponents(mPopup);

            Button cancelButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            cancelButton.Click += (sender, e) => Close(DialogResult.Cancel);
            AddButtons(cancelButton);

            // The popup loads when the window opens, with an empty set of entries marked as
            // already chosen.
            Opened += (sender, e) => mPopup.OnPopupOpened(Enumerable.Empty<SEID>());
        }

        void SelectUserGroupPopup.IListener.OnUserToggled(SEID user, bool isSelected)
        {
            // An uncheck picks nothing, and the dialog stays open.
            if (!isSelected)
                return;

            mSelected = new UserGroupData { Name = user.Data, IsGroup = user.IsGroup };
            Close(DialogResult.OK);
        }

        UserGroupData mSelected;

        readonly SelectUserGroupPopup mPopup;
    }
}
