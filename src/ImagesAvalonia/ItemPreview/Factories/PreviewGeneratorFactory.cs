using System;
using System.Collections.Generic;

using Avalonia.Media;

using ImagesGui.ItemPreview.PreviewGenerators;

using ImagesAvalonia.ItemPreview.PreviewGenerators;

namespace ImagesAvalonia.ItemPreview.Factories
{
    /// <summary>
    /// Picks the preview generator of a file extension: the image formats Avalonia decodes.
    /// </summary>
    internal class PreviewGeneratorFactory : IGetPreviewGenerator
    {
        internal static PreviewGeneratorFactory Get()
        {
            return mInstance;
        }

        /// <summary>
        /// Null for an extension with no preview.
        /// </summary>
        public IPreviewGenerator<IImage> GetPreviewGenerator(string fileExtension)
        {
            if (fileExtension == null || !IMAGE_EXTENSIONS.Contains(fileExtension))
                return null;

            return mBitmapPreviewGenerator;
        }

        readonly IPreviewGenerator<IImage> mBitmapPreviewGenerator = new BitmapPreviewGenerator();

        static readonly PreviewGeneratorFactory mInstance = new PreviewGeneratorFactory();

        static readonly HashSet<string> IMAGE_EXTENSIONS = new HashSet<string>(
            new string[] { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".ico", ".webp" },
            StringComparer.OrdinalIgnoreCase);
    }
}
