using System.IO;
using System.Threading.Tasks;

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
            string newName = await Sync.NewNameDialog.NewNameAsync(window, name, bIsCreation);

            if (newName == null)
                return null;

            return bIsCreation ? Path.Combine(parentDirectory, newName) : newName;
        }
    }
}
