// Stands in for the merge library's tool request: the files to diff or merge, their names and the result file.
namespace Codice.CM.Client.Differences.Merge
{
    public class MergeToolInfo
    {
        public class Revision
        {
            public string FileName { get; private set; }

            /// <summary>
            /// The name shown for the file, such as a branch or changeset; the file's name when
            /// none was given.
            /// </summary>
            public string SymbolicName { get; private set; }

            public Revision(string fileName, string symbolicName)
            {
                FileName = fileName;
                SymbolicName = string.IsNullOrEmpty(symbolicName) ?
                    System.IO.Path.GetFileName(fileName) : symbolicName;
            }
        }

        /// <summary>
        /// In a merge, Left is the source (the changes merged in) and Right the destination.
        /// </summary>
        public Revision Left { get; private set; }
        public Revision Right { get; private set; }
        public Revision Base { get; private set; }
        public string ResultFile { get; private set; }
        public ComparisonMethod ComparisonMethod { get; private set; }

        /// <summary>
        /// Save the result without a window when nothing conflicts.
        /// </summary>
        public bool IsAutomatic { get; private set; }

        /// <summary>
        /// Never open a window: merge automatically or leave the result unsaved.
        /// </summary>
        public bool IsSilent { get; private set; }

        public bool IsMerging { get { return ResultFile != null; } }
        public bool IsDiffing { get { return !IsMerging; } }

        public MergeToolInfo(
            Revision left,
            Revision right,
            Revision baseRevision,
            string resultFile,
            ComparisonMethod comparisonMethod,
            bool isAutomatic,
            bool isSilent)
        {
            Left = left;
            Right = right;
            Base = baseRevision;
            ResultFile = resultFile;
            ComparisonMethod = comparisonMethod;
            IsAutomatic = isAutomatic;
            IsSilent = isSilent;
        }
    }
}
