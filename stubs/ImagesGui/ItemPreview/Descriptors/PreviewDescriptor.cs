// Stands in for the image library's description of an item to preview: its file and the properties shown beside it.
using System.Collections.Generic;

namespace ImagesGui.ItemPreview.Descriptors
{
    public class PreviewDescriptor
    {
        /// <summary>
        /// The local file to preview; null when there is none (a directory, a deleted item).
        /// </summary>
        public string FilePath { get; private set; }
        public List<KeyValuePair<string, string>> Properties { get; private set; }

        public PreviewDescriptor(string filePath, List<KeyValuePair<string, string>> properties)
        {
            FilePath = filePath;
            Properties = properties;
        }
    }
}
