// Stands in for the merge engine's text executors: the three-way and two-way line merges of one declaration's text, and the line differences shown for it.
using System.Collections.Generic;
using System.Linq;

using DiffPlex.DiffBuilder;
using DiffPlex.DiffBuilder.Model;

namespace Codice.CM.SemanticMerge
{
    public class ThreeWayMergeExecutor
    {
        /// <summary>
        /// False when both sides changed the same lines differently.
        /// </summary>
        public virtual bool TryMerge(string baseText, string srcText, string dstText, out string result)
        {
            return LineMerge.TryMerge(baseText, srcText, dstText, out result);
        }
    }

    /// <summary>
    /// Merges a declaration without asking: only when the text merge has no conflict.
    /// </summary>
    public class Automatic3WayMergeExecutor : ThreeWayMergeExecutor
    {
    }

    /// <summary>
    /// The text merge the windowless runs (automatic resolution, conflicts report) use.
    /// </summary>
    public class AutomaticExternal3WayMergeToolExecutor : ThreeWayMergeExecutor
    {
        public static AutomaticExternal3WayMergeToolExecutor Build()
        {
            return new AutomaticExternal3WayMergeToolExecutor();
        }
    }

    /// <summary>
    /// Merges a declaration both sides added: their common lines once, each side's own lines.
    /// </summary>
    public class TwoWayMergeExecutor
    {
        public bool TryMerge(string srcText, string dstText, out string result)
        {
            List<string> common = CSharpParser.SplitLines(srcText)
                .Intersect(CSharpParser.SplitLines(dstText)).ToList();
            return LineMerge.TryMerge(string.Concat(common), srcText, dstText, out result);
        }
    }

    public class DifferencesExecutor
    {
        /// <summary>
        /// The lines of both texts, each marked "  " (same), "- " (only in the first) or "+ ".
        /// </summary>
        public List<string> GetDifferences(string oldText, string newText)
        {
            DiffPaneModel model = InlineDiffBuilder.Diff(oldText ?? string.Empty, newText ?? string.Empty, false);
            return model.Lines.Select(l => GetMark(l.Type) + l.Text).ToList();
        }

        static string GetMark(ChangeType type)
        {
            switch (type)
            {
                case ChangeType.Deleted: return "- ";
                case ChangeType.Inserted: return "+ ";
                default: return "  ";
            }
        }
    }
}
