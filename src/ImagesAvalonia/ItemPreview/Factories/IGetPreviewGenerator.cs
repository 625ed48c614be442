/*
 * Factory lookup that returns an image preview generator for a given file extension string.
 */
using ImagesGui.ItemPreview.PreviewGenerators;

using Avalonia.Media;

namespace ImagesAvalonia.ItemPreview.Factories
{
    interface IGetPreviewGenerator
    {
        IPreviewGenerator<IImage> GetPreviewGenerator(
            string fileExtension);
    }
}
