/*
 * Turns an image file into an Avalonia bitmap for an item preview, using only the decoders
 * Avalonia ships with, and logs and returns null when the file can't be read.
 */
using Avalonia.Media;
using Avalonia.Media.Imaging;

using Codice.LogWrapper;

using ImagesGui.ItemPreview.PreviewGenerators;

namespace ImagesAvalonia.ItemPreview.PreviewGenerators
{
    /// <summary>
    /// Reads an image file with the decoders Avalonia carries.
    /// </summary>
    internal class BitmapPreviewGenerator : IPreviewGenerator<IImage>
    {
        IImage IPreviewGenerator<IImage>.GeneratePreview(string filePath)
        {
            try
            {
                return new Bitmap(filePath);
            }
            catch (System.Exception ex)
            {
                mLog.ErrorFormat("Can't read the image {0}: {1}", filePath, ex.Message);
                // Null stands for no preview, so callers must handle it instead of an exception.
                return null;
            }
        }

        static readonly ILog mLog = LogManager.GetLogger("BitmapPreviewGenerator");
    }
}
