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

            List<ChangesetInfo> Annotate(
                RepositoryData data, ChangesetInfo changeset, string path, string[] lines)
            {
                List<ChangesetInfo> result = Enumerable.Repeat(changeset, lines.Length).ToList();
                ChangesetInfo parent = changeset.ParentId < 0 ? null :
                    data.Changesets.FirstOrDefault(c => c.ChangesetId == changeset.ParentId);

                if (parent == null || lines.Length == 0)
                    return result;

                string[] parentLines = GetLines(data, parent, path);

                if (parentLines.Length == 0)
                    return result;

                List<ChangesetInfo> parentResult = Annotate(data, parent, path, parentLines);
                DiffResult diff = Differ.Instance.CreateLineDiffs(
                    string.Join("\n", parentLines), string.Join("\n", lines), false);

                // lines outside the changed blocks come unchanged from the parent
                int oldLine = 0;
                int newLine = 0;
                foreach (DiffBlock block in diff.DiffBlocks.Concat(new[] { new DiffBlock(
                    parentLines.Length, 0, lines.Length, 0) }))
                {
                    while (newLine < block.InsertStartB && oldLine < block.DeleteStartA)
                        result[newLine++] = parentResult[oldLine++];

                    oldLine = block.DeleteStartA + block.DeleteCountA;
                    newLine = block.InsertStartB + block.InsertCountB;
                }

                return result;
            }

            string[] GetLines(RepositoryData data, ChangesetInfo changeset, string path)
            {
                SortedDictionary<string, string> tree;
                string hash;

                if (changeset == null || !data.Trees.TryGetValue(changeset.ChangesetId, out tree) ||
                    !tree.TryGetValue(path, out hash) || string.IsNullOrEmpty(hash))
                    return new string[0];

                return RepositoryDifferences.GetText(mRepSpec, hash).Replace("\r\n", "\n").Split('\n');
            }

            readonly RepositorySpec mRepSpec;
        }
    }
}
