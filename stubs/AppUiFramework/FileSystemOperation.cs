// Stand-in for the UI library's file system helpers: the save and open pickers of the window's storage provider, and showing a path in the desktop's file manager.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Platform.Storage;

using Codice.Utils;

namespace AppUiFramework
{
    public static class FileSystemOperation
    {
        public static async Task<string> GetSaveDestinationPath(
            Window window,
            string title,
            string defaultFileName,
            string defaultFolder,
            string defaultExtension,
            List<FilePickerFileType> fileTypes)
        {
            FilePickerSaveOptions options = new FilePickerSaveOptions
            {
                Title = title,
                SuggestedFileName = defaultFileName,
                DefaultExtension = string.IsNullOrEmpty(defaultExtension) ? null : defaultExtension,
                FileTypeChoices = fileTypes,
                SuggestedStartLocation = await GetFolder(window, defaultFolder)
            };

            IStorageFile file = await window.StorageProvider.SaveFilePickerAsync(options);

            return file == null ? null : GetFullPath(file.Path);
        }

        public static async Task<string> GetExePath(
            Window window,
            string title,
            string defaultFolder,
            bool allowMultiple)
        {
            FilePickerOpenOptions options = new FilePickerOpenOptions
            {
                Title = title,
                AllowMultiple = allowMultiple,
                SuggestedStartLocation = await GetFolder(window, defaultFolder)
            };

            IReadOnlyList<IStorageFile> files =
                await window.StorageProvider.OpenFilePickerAsync(options);

            return files == null || files.Count == 0 ? null : GetFullPath(files[0].Path);
        }

        public static void OpenInExplorer(string path)
        {
            if (string.IsNullOrEmpty(path))
                return;

            OpenBrowser.TryOpen(Directory.Exists(path) ? path : Path.GetDirectoryName(path));
        }

        public static string GetFullPath(Uri uri)
        {
            return uri.IsAbsoluteUri && uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString(uri.ToString());
        }

        static async Task<IStorageFolder> GetFolder(Window window, string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return null;

            return await window.StorageProvider.TryGetFolderFromPathAsync(folder);
        }
    }
}
