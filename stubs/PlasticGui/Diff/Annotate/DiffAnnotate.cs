// Stand-in for the GUI library's annotation of a diff's newer side: for each line, the changeset
// that last changed it, walking back the changeset's parents on the stand-in server.
using System.Collections.Generic;
using System.Linq;

using DiffPlex;
using DiffPlex.Model;

using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Diff;
using StandInServer;

namespace PlasticGui.Diff.Annotate
{
    public interface IDiffAnnotateLoader<T>
    {
        T Load(DiffViewEntry entry);
    }

    public class DiffAnnotation
    {
        // one entry per line of the newer side: the changeset that last changed it
        public List<ChangesetInfo> Lines { get; private set; }

        public DiffAnnotation(List<ChangesetInfo> lines)
        {
            Lines = lines;
        }
    }

    public static class BuildDiffAnnotateLoader
    {
        public static IDiffAnnotateLoader<DiffAnnotation> FromObjectInfo(
            RepositorySpec repSpec, RepObjectInfo repObjectInfo)
        {
            return new Loader(repSpec);
        }

        class Loader : IDiffAnnotateLoader<DiffAnnotation>
        {
            internal Loader(RepositorySpec repSpec)
            {
                mRepSpec = repSpec;
            }

            // null when the entry has no newer side to annotate
            public DiffAnnotation Load(DiffViewEntry entry)
            {
                if (entry == null || entry.Right.Revision == null)
                    return null;

                RepositoryData data = Store.Load(mRepSpec);
                ChangesetInfo changeset = Repository.GetChangeset(data, entry.Right.Revision.ChangesetId);
                string[] lines = GetLines(data, changeset, entry.Path);

                return new DiffAnnotation(Annotate(data, changeset, entry.Path, lines));
            }

            // A line keeps the changeset that wrote it in the parent or, through a merge link,
            // in the merge's source; the rest are this changeset's own.
            List<ChangesetInfo> Annotate(
                RepositoryData data, ChangesetInfo changeset, string path, string[] lines)
            {
                List<ChangesetInfo> result = Enumerable.Repeat(changeset, lines.Length).ToList();

                IEnumerable<long> previousIds = new[] { changeset.ParentId }.Concat(data.MergeLinks
                    .Where(l => l.DestinationChangesetId == changeset.ChangesetId &&
                        (l.Type == null || l.Type == Merges.MERGE_LINK))
                    .Select(l => l.SourceChangesetId));

                foreach (long previousId in previousIds)
                {
                    ChangesetInfo previous = previousId < 0 ? null :
                        data.Changesets.FirstOrDefault(c => c.ChangesetId == previousId);
                    string[] previousLines = GetLines(data, previous, path);

                    if (previousLines.Length == 0 || lines.Length == 0)
                        continue;

                    Inherit(result, changeset, lines, previousLines,
                        Annotate(data, previous, path, previousLines));
                }

                return result;
            }

            static void Inherit(
                List<ChangesetInfo> result,
                ChangesetInfo changeset,
                string[] lines,
                string[] previousLines,
                List<ChangesetInfo> previousResult)
            {
                DiffResult diff = Differ.Instance.CreateLineDiffs(
                    string.Join("\n", previousLines), string.Join("\n", lines), false);

                int oldLine = 0;
                int newLine = 0;
                foreach (DiffBlock block in diff.DiffBlocks.Concat(new[] { new DiffBlock(
                    previousLines.Length, 0, lines.Length, 0) }))
                {
                    while (newLine < block.InsertStartB && oldLine < block.DeleteStartA)
                    {
                        if (result[newLine] == changeset)
                            result[newLine] = previousResult[oldLine];
                        newLine++;
                        oldLine++;
                    }

                    oldLine = block.DeleteStartA + block.DeleteCountA;
                    newLine = block.InsertStartB + block.InsertCountB;
                }
            }

            string[] GetLines(RepositoryData data, ChangesetInfo changeset, string path)
            {
                SortedDictionary<string, string> tree;
                string hash;

                if (changeset == null || !data.Trees.TryGetValue(changeset.ChangesetId, out tree) ||
                    !tree.TryGetValue(path, out hash) || string.IsNullOrEmpty(hash))
                    return new string[0];

                string text = RepositoryDifferences.GetText(mRepSpec, hash).Replace("\r\n", "\n");
                return (text.EndsWith("\n") ? text.Substring(0, text.Length - 1) : text).Split('\n');
            }

            readonly RepositorySpec mRepSpec;
        }
    }
}
