// Stands in for the GUI library's data of a label to create, as the create label dialog fills it.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Labels
{
    public class LabelCreationData
    {
        public bool Result { get; set; }
        public RepositorySpec RepSpec { get; private set; }
        public long ChangesetId { get; private set; }
        public string Name { get; private set; }
        public string Comment { get; private set; }
        public bool ContentDependent { get; private set; }
        public bool LabelAllXlinkedRepositories { get; private set; }
        public List<RepositorySpec> XlinksToLabel { get; set; }

        public LabelCreationData()
        {
        }

        public LabelCreationData(
            RepositorySpec repSpec,
            long changesetId,
            string name,
            string comment,
            bool bContentDependent,
            bool bLabelAllXlinkedRepositories,
            List<RepositorySpec> xlinksToLabel)
        {
            RepSpec = repSpec;
            ChangesetId = changesetId;
            Name = name;
            Comment = comment;
            ContentDependent = bContentDependent;
            LabelAllXlinkedRepositories = bLabelAllXlinkedRepositories;
            XlinksToLabel = xlinksToLabel;
        }
    }
}
