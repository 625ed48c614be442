// Stands in for the merge library's three-way text merge, computed over DiffPlex line diffs of base to each side.
using System;
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.Merge
{
    public static class ThreeWayMerge
    {
        public static List<MergeChunk> Calculate(
            IList<string> baseLines,
            IList<string> sourceLines,
            IList<string> destinationLines,
            ComparisonMethod method)
        {
            List<Hunk> hunks = new List<Hunk>();
            foreach (LineDifference diff in LineDifference.Calculate(baseLines, sourceLines, method))
                hunks.Add(new Hunk(diff, true));
            foreach (LineDifference diff in LineDifference.Calculate(baseLines, destinationLines, method))
                hunks.Add(new Hunk(diff, false));

            hunks.Sort((a, b) => a.Diff.LeftStart != b.Diff.LeftStart ?
                a.Diff.LeftStart.CompareTo(b.Diff.LeftStart) :
                a.Diff.LeftCount.CompareTo(b.Diff.LeftCount));

            List<MergeChunk> result = new List<MergeChunk>();
            int basePos = 0;
            int i = 0;

            while (i < hunks.Count)
            {
                List<Hunk> group = new List<Hunk>();
                group.Add(hunks[i]);
                int groupStart = hunks[i].Start;
                int groupEnd = hunks[i].End;
                i++;

                while (i < hunks.Count && Overlaps(groupStart, groupEnd, hunks[i]))
                {
                    group.Add(hunks[i]);
                    groupEnd = Math.Max(groupEnd, hunks[i].End);
                    i++;
                }

                if (groupStart > basePos)
                    result.Add(Unchanged(baseLines, basePos, groupStart));

                result.Add(BuildChunk(
                    group, groupStart, groupEnd, baseLines, sourceLines, destinationLines, method));
                basePos = groupEnd;
            }

            if (basePos < baseLines.Count)
                result.Add(Unchanged(baseLines, basePos, baseLines.Count));

            return result;
        }

        /// <summary>
        /// Changes touch when their base lines cross, when they start at the same line, or when
        /// one adds lines inside the other's replaced lines.
        /// </summary>
        static bool Overlaps(int groupStart, int groupEnd, Hunk hunk)
        {
            if (hunk.Start == groupStart)
                return true;
            if (hunk.Start < groupEnd)
                return true;
            return hunk.Start == groupEnd && groupStart == groupEnd;
        }

        static MergeChunk BuildChunk(
            List<Hunk> group,
            int groupStart,
            int groupEnd,
            IList<string> baseLines,
            IList<string> sourceLines,
            IList<string> destinationLines,
            ComparisonMethod method)
        {
            bool inSource = group.Exists(h => h.IsSource);
            bool inDestination = group.Exists(h => !h.IsSource);

            List<string> baseRegion = Slice(baseLines, groupStart, groupEnd);
            List<string> sourceRegion = Apply(group, true, groupStart, groupEnd, baseLines, sourceLines);
            List<string> destinationRegion = Apply(group, false, groupStart, groupEnd, baseLines, destinationLines);

            MergeChunk.ChunkType type;
            if (!inDestination)
                type = MergeChunk.ChunkType.ChangedInSource;
            else if (!inSource)
                type = MergeChunk.ChunkType.ChangedInDestination;
            else if (AreEqual(sourceRegion, destinationRegion, method))
                type = MergeChunk.ChunkType.ChangedInBoth;
            else
                type = MergeChunk.ChunkType.Conflict;

            return new MergeChunk(type, baseRegion, sourceRegion, destinationRegion);
        }

        /// <summary>
        /// The side's text for the base lines from start to end: base lines that side did not
        /// change, and its own lines where it did.
        /// </summary>
        static List<string> Apply(
            List<Hunk> group,
            bool isSource,
            int start,
            int end,
            IList<string> baseLines,
            IList<string> sideLines)
        {
            List<string> result = new List<string>();
            int pos = start;

            foreach (Hunk hunk in group)
            {
                if (hunk.IsSource != isSource)
                    continue;

                result.AddRange(Slice(baseLines, pos, hunk.Start));
                result.AddRange(Slice(sideLines, hunk.Diff.RightStart,
                    hunk.Diff.RightStart + hunk.Diff.RightCount));
                pos = hunk.End;
            }

            result.AddRange(Slice(baseLines, pos, end));
            return result;
        }

        static bool AreEqual(List<string> a, List<string> b, ComparisonMethod method)
        {
            if (a.Count != b.Count)
                return false;

            for (int i = 0; i < a.Count; i++)
            {
                if (TextLines.GetKey(a[i], method) != TextLines.GetKey(b[i], method))
                    return false;
            }
            return true;
        }

        static MergeChunk Unchanged(IList<string> baseLines, int start, int end)
        {
            List<string> lines = Slice(baseLines, start, end);
            return new MergeChunk(MergeChunk.ChunkType.Unchanged, lines, lines, lines);
        }

        static List<string> Slice(IList<string> lines, int start, int end)
        {
            List<string> result = new List<string>();
            for (int i = start; i < end; i++)
                result.Add(lines[i]);
            return result;
        }

        class Hunk
        {
            internal readonly LineDifference Diff;
            internal readonly bool IsSource;
            internal int Start { get { return Diff.LeftStart; } }
            internal int End { get { return Diff.LeftStart + Diff.LeftCount; } }

            internal Hunk(LineDifference diff, bool isSource)
            {
                Diff = diff;
                IsSource = isSource;
            }
        }
    }
}
