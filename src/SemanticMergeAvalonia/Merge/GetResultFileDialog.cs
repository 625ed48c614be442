/*
 * Lets the user pick where to save a merge result, using the save picker of the given parent
 * window and starting from a suggested file name.
 */
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Platform.Storage;

using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;

namespace SemanticMergeAvalonia.Merge
{
    /// <summary>
    /// Asks where to save an automatic merge's result when the command line gave no result file.
    /// </summary>
    internal class GetResultFileDialog : IGetResultFile
    {
        internal GetResultFileDialog(Window parentWindow)
        {
            mParentWindow = parentWindow;
        }

        async Task<string> IGetResultFile.GetResultFile(string suggestedFileName)
        {
            IStorageFile file = await mParentWindow.StorageProvider.SaveFilePickerAsync(
                new FilePickerSaveOptions
                {
                    Title = SemanticLocalization.GetString(SemanticLocalization.Name.SaveResultFileTitle),
                    SuggestedFileName = suggestedFileName
                });

            // Null when the picker is cancelled or the chosen file has no local path.
            return file?.TryGetLocalPath();
        }

        readonly Window mParentWindow;
    }
}
