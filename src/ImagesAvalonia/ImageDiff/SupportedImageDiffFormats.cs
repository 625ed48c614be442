using System.IO;

using ImagesAvalonia.ItemPreview.Factories;

namespace ImagesAvalonia.ImageDiff
{
    /// <summary>
    /// Tells whether a file can be shown in the image diff: its extension has a preview.
    /// </summary>
    internal static class SupportedImageDiffFormats
    {
        internal static bool IsSupported(string fileName, IGetPreviewGenerator getPreviewGenerator)
        {
            return getPreviewGenerator.GetPreviewGenerator(Path.GetExtension(fileName)) != null;
        }
    }
}
