// Stands in for the diff library's line differences, handed on to DiffPlex.
using System.Collections.Generic;

using DiffPlex;
using DiffPlex.Chunkers;
using DiffPlex.Model;

namespace Codice.CM.Client.Differences
{
    /// <summary>
    /// A run of lines of the left text (LeftStart, LeftCount) replaced by a run of the right one;
    /// a count of 0 means the lines were added or deleted at that position.
    /// </summary>
    public class LineDifference
    {
        public enum DifferenceType
        {
            Added,
            Deleted,
            Changed
        }

        public int LeftStart { get; private set; }
        public int LeftCount { get; private set; }
        public int RightStart { get; private set; }
        public int RightCount { get; private set; }

        public DifferenceType Type
        {
            get
            {
                if (LeftCount == 0)
                    return DifferenceType.Added;
                if (RightCount == 0)
                    return DifferenceType.Deleted;
                return DifferenceType.Changed;
            }
        }

        public LineDifference(int leftStart, int leftCount, int rightStart, int rightCount)
        {
            LeftStart = leftStart;
            LeftCount = leftCount;
            RightStart = rightStart;
            RightCount = rightCount;
        }

        public static List<LineDifference> Calculate(
            IList<string> leftLines, IList<string> rightLines, ComparisonMethod method)
        {
            DiffResult diff = Differ.Instance.CreateDiffs(
                BuildKeys(leftLines, method), BuildKeys(rightLines, method), false, false,
                mKeysChunker);

            List<LineDifference> result = new List<LineDifference>();
            foreach (DiffBlock block in diff.DiffBlocks)
            {
                result.Add(new LineDifference(
                    block.DeleteStartA, block.DeleteCountA,
                    block.InsertStartB, block.InsertCountB));
            }
            return result;
        }

        /// <summary>
        /// One chunk per key; an empty text has no lines at all.
        /// </summary>
        class KeysChunker : IChunker
        {
            public IReadOnlyList<string> Chunk(string text)
            {
                return text.Length == 0 ? new string[0] : text.Split('\n');
            }
        }

        static readonly IChunker mKeysChunker = new KeysChunker();

        static string BuildKeys(IList<string> lines, ComparisonMethod method)
        {
            List<string> keys = new List<string>(lines.Count);
            foreach (string line in lines)
                keys.Add(TextLines.GetKey(line, method));
            return string.Join("\n", keys);
        }
    }
}
