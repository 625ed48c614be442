using System.IO;

using Codice.CM.Common;

using ImagesAvalonia.ItemPreview.Factories;

namespace PlasticAvalonia.Diff
{
    /// <summary>
    /// Which of the diff viewer's controls shows an entry: the content one for an item on one side
    /// only, or one with a preview; the side by side one for the rest.
    /// </summary>
    internal static class GetDiffViewerType
    {
        internal static bool IsContentType(DiffViewEntry entry, IGetPreviewGenerator previewGeneratorFactory)
        {
            if (entry == null)
                return false;

            if (entry.IsSingleContributor())
                return true;

            return previewGeneratorFactory.GetPreviewGenerator(Path.GetExtension(entry.Path)) != null;
        }
    }
}
