// Stands in for the merge engine's text merge of one declaration: a three-way line merge over DiffPlex's line differences, that fails where both sides changed the same lines differently.
using System.Collections.Generic;
using System.Linq;
using System.Text;

using DiffPlex;
using DiffPlex.Model;

namespace Codice.CM.SemanticMerge
{
    public static class LineMerge
    {
        public static bool TryMerge(string baseText, string srcText, string dstText, out string result)
        {
            List<string> baseLines = CSharpParser.SplitLines(baseText);
            List<Hunk> srcHunks = GetHunks(baseText, srcText);
            List<Hunk> dstHunks = GetHunks(baseText, dstText);

            StringBuilder merged = new StringBuilder();
            int pos = 0, i = 0, j = 0;

            while (i < srcHunks.Count || j < dstHunks.Count)
            {
                bool srcFirst = j >= dstHunks.Count ||
                    (i < srcHunks.Count && srcHunks[i].Start <= dstHunks[j].Start);
                Hunk first = srcFirst ? srcHunks[i] : dstHunks[j];
                int start = first.Start, end = first.End;

                List<Hunk> srcGroup = new List<Hunk>();
                List<Hunk> dstGroup = new List<Hunk>();
                bool grew = true;
                while (grew)
                {
                    grew = false;
                    for (; i < srcHunks.Count && srcHunks[i].Start <= end; i++, grew = true)
                    {
                        srcGroup.Add(srcHunks[i]);
                        end = System.Math.Max(end, srcHunks[i].End);
                    }
                    for (; j < dstHunks.Count && dstHunks[j].Start <= end; j++, grew = true)
                    {
                        dstGroup.Add(dstHunks[j]);
                        end = System.Math.Max(end, dstHunks[j].End);
                    }
                }

                Append(merged, baseLines, pos, start);

                string srcResult = Apply(baseLines, start, end, srcGroup);
                string dstResult = Apply(baseLines, start, end, dstGroup);

                if (srcGroup.Count > 0 && dstGroup.Count > 0 && srcResult != dstResult)
                {
                    result = null;
                    return false;
                }

                merged.Append(srcGroup.Count > 0 ? srcResult : dstResult);
                pos = end;
            }

            Append(merged, baseLines, pos, baseLines.Count);
            result = merged.ToString();
            return true;
        }

        static string Apply(List<string> baseLines, int start, int end, List<Hunk> hunks)
        {
            StringBuilder result = new StringBuilder();
            int current = start;
            foreach (Hunk hunk in hunks)
            {
                Append(result, baseLines, current, hunk.Start);
                result.Append(string.Concat(hunk.Lines));
                current = hunk.End;
            }
            Append(result, baseLines, current, end);
            return result.ToString();
        }

        static void Append(StringBuilder result, List<string> lines, int from, int to)
        {
            for (int i = from; i < to; i++)
                result.Append(lines[i]);
        }

        static List<Hunk> GetHunks(string baseText, string otherText)
        {
            DiffResult diff = Differ.Instance.CreateDiffs(
                baseText, otherText, false, false, new LineChunker());

            return diff.DiffBlocks.Select(b => new Hunk
            {
                Start = b.DeleteStartA,
                End = b.DeleteStartA + b.DeleteCountA,
                Lines = diff.PiecesNew.Skip(b.InsertStartB).Take(b.InsertCountB).ToList()
            }).ToList();
        }

        class Hunk
        {
            internal int Start;
            internal int End;
            internal List<string> Lines;
        }

        class LineChunker : IChunker
        {
            public IReadOnlyList<string> Chunk(string text)
            {
                return CSharpParser.SplitLines(text);
            }
        }
    }
}
