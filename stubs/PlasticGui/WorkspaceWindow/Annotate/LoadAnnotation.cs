// Stands in for the GUI library's annotation of a file: for each line, the changeset (with its
// branch, owner and date) that last changed it, computed over the revisions' contents on the
// stand-in server, then over the workspace file's local changes when it is given.
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.CM.Common;
using Codice.CM.Common.Serialization;
using PlasticGui.Diff.Annotate;
using PlasticGui.WorkspaceWindow.Diff;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Annotate
{
    public class AnnotateResult
    {
        public string Text { get; set; }
        public List<AnnotatedLine> Lines { get; set; }
    }

    public static class LoadAnnotation
    {
        public static AnnotateResult ForParams(AnnotateViewParams parameters)
        {
            DiffViewEntry entry = new DiffViewEntry(
                parameters.RepSpec, parameters.CmPath, null, parameters.RevInfo);
            List<ChangesetInfo> changesets = BuildDiffAnnotateLoader.FromObjectInfo(
                parameters.RepSpec, parameters.RevInfo).Load(entry).Lines;
            string text = RepositoryDifferences.GetText(parameters.RepSpec, parameters.RevInfo.Hash)
                .Replace("\r\n", "\n");

            if (parameters.LocalPath != null && File.Exists(parameters.LocalPath))
                changesets = ApplyLocalChanges(
                    text, File.ReadAllText(parameters.LocalPath).Replace("\r\n", "\n"),
                    changesets, out text);

            RepositoryData data = Store.Load(parameters.RepSpec);

            return new AnnotateResult
            {
                Text = text,
                Lines = changesets.Select((changeset, i) => new AnnotatedLine
                {
                    LineNumber = i + 1,
                    Changeset = changeset,
                    BranchName = changeset == null ? string.Empty : data.Branches
                        .Where(b => b.Id == changeset.BranchId).Select(b => b.Name).FirstOrDefault()
                }).ToList()
            };
        }

        // The revision of the path in the changeset, or the one that last changed it before;
        // null when the path isn't there.
        public static RevisionInfo GetRevision(RepositorySpec repSpec, long changesetId, string cmPath)
        {
            return Revisions.Get(Store.Load(repSpec), changesetId, cmPath);
        }

        static List<ChangesetInfo> ApplyLocalChanges(
            string baseText, string localText, List<ChangesetInfo> changesets, out string text)
        {
            text = localText;
            string[] localLines = localText.Split('\n');
            List<ChangesetInfo> result = new List<ChangesetInfo>(new ChangesetInfo[localLines.Length]);
            DiffPlex.Model.DiffResult diff = DiffPlex.Differ.Instance.CreateLineDiffs(
                baseText, localText, false);

            int oldLine = 0;
            int newLine = 0;
            foreach (DiffPlex.Model.DiffBlock block in diff.DiffBlocks.Concat(new[] {
                new DiffPlex.Model.DiffBlock(changesets.Count, 0, localLines.Length, 0) }))
            {
                while (newLine < block.InsertStartB && oldLine < block.DeleteStartA)
                    result[newLine++] = changesets[oldLine++];

                oldLine = block.DeleteStartA + block.DeleteCountA;
                newLine = block.InsertStartB + block.InsertCountB;
            }

            return result;
        }
    }
}
