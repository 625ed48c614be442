// Stands in for the GUI library's annotation of a file: for each line, the changeset (with its
// branch, owner and date) that last changed it, computed over the revisions' contents on the
// stand-in server.
using System.Collections.Generic;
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
            RepositoryData data = Store.Load(parameters.RepSpec);
            string text = RepositoryDifferences.GetText(parameters.RepSpec, parameters.RevInfo.Hash ??
                Revisions.Get(data, parameters.RevInfo.ChangesetId, parameters.CmPath).Hash)
                .Replace("\r\n", "\n");

            return new AnnotateResult
            {
                Text = text,
                Lines = changesets.Select((changeset, i) => new AnnotatedLine
                {
                    LineNumber = i + 1,
                    Changeset = changeset,
                    BranchName = data.Branches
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
    }
}
