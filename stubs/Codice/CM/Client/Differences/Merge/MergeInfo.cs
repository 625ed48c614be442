// Stands in for the merge library's merge of a tool request: the contributors' texts and the merge regions between them.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Codice.CM.Client.Differences.Merge
{
    public class MergeInfo
    {
        public string BaseText { get; private set; }
        public string SourceText { get; private set; }
        public string DestinationText { get; private set; }
        public IList<MergeChunk> Chunks { get { return mChunks; } }

        public int ConflictsCount
        {
            get { return ((List<MergeChunk>)mChunks).FindAll(c => c.IsConflict).Count; }
        }

        /// <summary>
        /// With no base file, the merge is two-way: every difference between source and
        /// destination conflicts.
        /// </summary>
        public MergeInfo(MergeToolInfo toolInfo)
        {
            mToolInfo = toolInfo;

            SourceText = Read(toolInfo.Left.FileName, out Encoding encoding);
            DestinationText = Read(toolInfo.Right.FileName, out mEncoding);
            BaseText = toolInfo.Base == null ?
                string.Empty : Read(toolInfo.Base.FileName, out encoding);

            mChunks = ThreeWayMerge.Calculate(
                TextLines.Split(BaseText),
                TextLines.Split(SourceText),
                TextLines.Split(DestinationText),
                toolInfo.ComparisonMethod);
        }

        /// <summary>
        /// The merged text when nothing conflicts; null otherwise.
        /// </summary>
        public string GetAutomaticResult()
        {
            List<string> lines = new List<string>();
            foreach (MergeChunk chunk in mChunks)
            {
                if (chunk.IsConflict)
                    return null;
                lines.AddRange(chunk.AutomaticLines);
            }
            return TextLines.Join(lines);
        }

        /// <summary>
        /// Writes the result file in the destination's encoding.
        /// </summary>
        public void SaveResult(string text)
        {
            File.WriteAllText(mToolInfo.ResultFile, text, mEncoding);
        }

        static string Read(string path, out Encoding encoding)
        {
            using (StreamReader reader = new StreamReader(path, new UTF8Encoding(false), true))
            {
                string result = reader.ReadToEnd();
                encoding = reader.CurrentEncoding;
                return result;
            }
        }

        readonly MergeToolInfo mToolInfo;
        readonly Encoding mEncoding;
        readonly IList<MergeChunk> mChunks;
    }
}
