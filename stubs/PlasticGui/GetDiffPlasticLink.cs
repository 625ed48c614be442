// Stands in for the GUI library's link to the differences of a changeset (or shelve):
// plastic://<server>/<repository>?diff=<changeset id>.
using System;

using Codice.CM.Common;

namespace PlasticGui
{
    public static class GetDiffPlasticLink
    {
        public static string FromChangesetId(RepositorySpec repSpec, long changesetId)
        {
            return string.Format("{0}?diff={1}", ForRepository(repSpec), changesetId);
        }

        internal static string ForRepository(RepositorySpec repSpec)
        {
            return string.Format("plastic://{0}/{1}",
                Uri.EscapeDataString(repSpec.Server), Uri.EscapeDataString(repSpec.Name));
        }
    }
}
