// Stands in for the image library's preview generator: the preview of a file, in the UI's image type.
namespace ImagesGui.ItemPreview.PreviewGenerators
{
    public interface IPreviewGenerator<T>
    {
        /// <summary>Null when the file can't be read as a preview.</summary>
        T GeneratePreview(string filePath);
    }
}
