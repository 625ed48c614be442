// Stand-in for the GUI library's reading of the repository named by a plastic link:
// plastic://<server>/<repository>[/...].
using System;

using Codice.CM.Common;

namespace PlasticGui
{
    public static class CreateRepSpecFromUri
    {
        // null for a link that names no repository
        public static RepositorySpec GetRepSpecFromUri(Uri uri)
        {
            if (uri.Scheme != "plastic")
                return null;

            string repository = uri.AbsolutePath.Trim('/').Split('/')[0];
            string server = uri.GetComponents(UriComponents.HostAndPort, UriFormat.Unescaped);

            if (repository.Length == 0 || server.Length == 0)
                return null;

            return RepositorySpec.BuildFromNameAndResolvedServer(
                Uri.UnescapeDataString(repository), server);
        }
    }
}
