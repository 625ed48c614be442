/*
 * Asks for a name in a text dialog and returns it, or null when the dialog isn't accepted with OK.
 * Creation or renaming, and directory or file, choose the title, the prompt and the button label.
 * The typed text is checked by NewNameValidation before the dialog can close. A new item's name is
 * joined to its parent folder, while a renamed item's name is returned as typed.
 */
using System.IO;
using System.Threading.Tasks;

using AppUiFramework;

using PlasticGui;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs
{
    /// <summary>
    /// The name of an item of the workspace explorer: a new item's full path below its folder, or
    /// the new name of a renamed one. Null when the user cancels.
    /// </summary>
    internal static class NewNameDialog
    {
        internal static async Task<string> NewNameAsync(
            PlasticWindow window,
            string parentDirectory,
            string name,
            bool bIsCreation,
            bool bIsDirectory)
        {
            // Renaming always takes the rename title; a creation picks the directory or the file
            // title.
            PlasticLocalization.Name title = !bIsCreation ?
                PlasticLocalization.Name.RenameMenuItem : bIsDirectory ?
                    PlasticLocalization.Name.CreateDirectoryMenuItem :
                    PlasticLocalization.Name.AddNewFileMenuItem;

            using (InputTextDialog dialog = new InputTextDialog(
                       450,
                       100,
                       PlasticLocalization.GetString(title),
                       null,
                       PlasticLocalization.GetString(bIsCreation ?
                           PlasticLocalization.Name.Name :
                           PlasticLocalization.Name.RenameDialogMessage),
                       PlasticLocalization.GetString(bIsCreation ?
                           PlasticLocalization.Name.CreateButton :
                           PlasticLocalization.Name.RenameButton),
                       name,
                       (text, closer, progressControls) => NewNameValidation.AsyncValidation(
                           new NewNameData(bIsCreation ? string.Empty : name, text),
                           closer,
                           progressControls)))
            {
                if (await dialog.ShowDialog<DialogResult>(window) != DialogResult.Ok)
                    return null;

                string newName = dialog.NameEntry.Text;
                // Example: parent "src" and name "a.txt" give "src/a.txt" on Unix-like systems and
                // "src\a.txt" on Windows.
                return bIsCreation ? Path.Combine(parentDirectory, newName) : newName;
            }
        }
    }
}
