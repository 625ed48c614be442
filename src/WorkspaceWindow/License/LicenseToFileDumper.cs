/*
 * Saves the raw license bytes to a file the user picks in a save dialog. The localized filter
 * string is split into a display name and a pattern for the dialog. If the dialog returns no path,
 * nothing is written. Any exception, from parsing the filter through writing the file, goes to
 * ExceptionsHandler and does not leave the async task.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Codice.Client.Common.Threading;
using Codice.Utils;
using PlasticGui;

using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.License
{
    internal static class LicenseToFileDumper
    {
        internal static async Task DumpLicenseToFileAsync(
            byte[] license,
            Window window)
        {
            try
            {
                string filter = PlasticLocalization.GetString(
                    PlasticLocalization.Name.SaveLicensesTxtFileFilter);

                // The filter is read as "name|pattern", split at the first pipe. For example,
                // "Text|*.txt" gives name "Text" and pattern "*.txt". With no pipe the index is
                // -1, the range below throws, and the catch handles it.
                int pipeIndex = filter.IndexOf("|");

                string filterExtension = filter[(pipeIndex + 1) ..];
                string filterName = filter[..pipeIndex];

                var fileType = new FilePickerFileType(filterName)
                {
                    Patterns = new List<string>() { filterExtension }
                };

                string filename = await FileSystemOperation.GetSaveDestinationPath(
                    window,
                    PlasticLocalization.GetString(PlasticLocalization.Name.SaveLicenses),
                    string.Empty,
                    "",
                    filterExtension,
                    new List<FilePickerFileType>() { fileType }
                );

                // A null or empty path is treated as no destination chosen.
                if (string.IsNullOrEmpty(filename))
                    return;

                // Writes the bytes unchanged, replacing any existing file at that path.
                File.WriteAllBytes(filename, license);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

    }
}
