// Stand-in for the GUI library's link to the changes of a changeset.
using Codice.CM.Common;

namespace PlasticGui
{
    public static class GetDiffPlasticLink
    {
        public static string FromChangesetId(RepositorySpec repSpec, long changesetId)
        {
            return PlasticLink.Build(PlasticLink.DIFF, repSpec, "changeset", changesetId.ToString());
        }
    }
}
