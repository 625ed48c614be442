// Stands in for the GUI library's data of a label to put on a changeset, as the label changeset
// dialog fills it, with the text that explains what is labelled.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Changesets
{
    public class ChangesetLabelData
    {
        public bool Result { get; set; }
        public RepositorySpec RepSpec { get; private set; }
        public string Name { get; private set; }
        public long ChangesetId { get; private set; }
        public string Comment { get; private set; }
        public bool LabelAllXlinkedRepositories { get; private set; }
        public List<RepositorySpec> XlinksToLabel { get; set; }

        public ChangesetLabelData()
        {
        }

        public ChangesetLabelData(
            RepositorySpec repSpec,
            string name,
            long changesetId,
            string comment,
            bool bLabelAllXlinkedRepositories,
            List<RepositorySpec> xlinksToLabel)
        {
            RepSpec = repSpec;
            Name = name;
            ChangesetId = changesetId;
            Comment = comment;
            LabelAllXlinkedRepositories = bLabelAllXlinkedRepositories;
            XlinksToLabel = xlinksToLabel;
        }
    }

    public static class ChangesetLabelUserInfo
    {
        public static string GetExplanation(
            RepositorySpec repSpec, string branchName, ChangesetInfo changesetInfo)
        {
            return PlasticLocalization.GetString(
                PlasticLocalization.Name.LabelChangesetExplanation,
                changesetInfo.ChangesetId, branchName, repSpec.ToDisplayString());
        }
    }

    public static class ChangesetLabelValidation
    {
        public static void AsyncValidation(
            ChangesetLabelData data,
            IPlasticDialogCloser closer,
            IProgressControls progressControls)
        {
            ObjectNameValidation.Validate(data.Name, () =>
            {
                QueryResult result = Plastic.API.FindQuery(
                    data.RepSpec, string.Format("find label where name='{0}'", data.Name));

                foreach (System.Collections.IList rows in result.Result)
                {
                    if (rows.Count > 0)
                    {
                        return PlasticLocalization.GetString(
                            PlasticLocalization.Name.LabelAlreadyExistsError, data.Name);
                    }
                }

                return null;
            }, closer, progressControls);
        }
    }
}
