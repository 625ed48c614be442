// Stands in for the semantic engine's differences: declarations of two files paired by kind and name (also across containers), then reported as added, deleted, changed or moved.
using System.Collections.Generic;
using System.Linq;

using Codice.Tree;

namespace Codice.CM.SemanticMerge
{
    public abstract class Difference
    {
        /// <summary>The declaration in the older file (null when added).</summary>
        public Declaration Src;
        /// <summary>The declaration in the newer file (null when deleted).</summary>
        public Declaration Dst;

        public Declaration Declaration { get { return Dst ?? Src; } }
    }

    public class DiffAdded : Difference { }

    public class DiffDeleted : Difference { }

    public class DiffChanged : Difference { }

    public class DiffMoved : Difference
    {
        public bool IsChanged;
    }

    public class SemanticDiffInfo
    {
        public Declaration Left;
        public Declaration Right;
        public List<Difference> Differences = new List<Difference>();
    }

    public static class SemanticDiff
    {
        public static SemanticDiffInfo Calculate(Declaration left, Declaration right)
        {
            SemanticDiffInfo result = new SemanticDiffInfo { Left = left, Right = right };
            Dictionary<Declaration, Declaration> map = DeclarationMatcher.Match(left, right);
            HashSet<Declaration> matched = new HashSet<Declaration>(map.Values);

            foreach (Declaration l in left.GetDescendants())
            {
                if (!map.TryGetValue(l, out Declaration r))
                {
                    if (map.ContainsKey(l.Parent))
                        result.Differences.Add(new DiffDeleted { Src = l });
                    continue;
                }

                bool isChanged = !TextNormalizer.AreEqual(l.OwnText, r.OwnText);

                if (map[l.Parent] != r.Parent)
                    result.Differences.Add(new DiffMoved { Src = l, Dst = r, IsChanged = isChanged });
                else if (isChanged)
                    result.Differences.Add(new DiffChanged { Src = l, Dst = r });
            }

            foreach (Declaration r in right.GetDescendants())
            {
                if (!matched.Contains(r) && matched.Contains(r.Parent))
                    result.Differences.Add(new DiffAdded { Dst = r });
            }

            result.Differences = result.Differences.OrderBy(
                d => d.Dst != null ? d.Dst.LocationSpan.StartLine : d.Src.LocationSpan.StartLine).ToList();
            return result;
        }
    }

    public static class DeclarationMatcher
    {
        /// <summary>
        /// Pairs each declaration of left with one of right: first by kind and name under paired
        /// containers, then, for the rest, by kind and name anywhere when only one candidate is left.
        /// </summary>
        public static Dictionary<Declaration, Declaration> Match(Declaration left, Declaration right)
        {
            Dictionary<Declaration, Declaration> map = new Dictionary<Declaration, Declaration>();
            HashSet<Declaration> used = new HashSet<Declaration>();
            MatchChildren(left, right, map, used);

            bool found = true;
            while (found)
            {
                found = false;
                List<Declaration> unmatchedRight = right.GetDescendants().Where(d => !used.Contains(d)).ToList();

                foreach (Declaration l in left.GetDescendants().Where(d => !map.ContainsKey(d)))
                {
                    List<Declaration> candidates = unmatchedRight.Where(r => r.Key == l.Key).ToList();
                    if (candidates.Count != 1)
                        continue;

                    MatchChildren(l, candidates[0], map, used);
                    found = true;
                    break;
                }
            }

            return map;
        }

        static void MatchChildren(
            Declaration left,
            Declaration right,
            Dictionary<Declaration, Declaration> map,
            HashSet<Declaration> used)
        {
            map[left] = right;
            used.Add(right);

            foreach (Declaration leftChild in left.Children)
            {
                Declaration rightChild = right.Children.FirstOrDefault(
                    c => !used.Contains(c) && c.Key == leftChild.Key);

                if (rightChild != null)
                    MatchChildren(leftChild, rightChild, map, used);
            }
        }
    }

    public static class TextNormalizer
    {
        /// <summary>
        /// Equal but for indentation, trailing spaces and blank lines.
        /// </summary>
        public static bool AreEqual(string a, string b)
        {
            return Normalize(a) == Normalize(b);
        }

        static string Normalize(string text)
        {
            return string.Join("\n", text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        }
    }
}
