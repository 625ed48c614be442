// Stand-in for the GUI library's repository of a link; null when the link names none.
using System;

using Codice.CM.Common;

namespace PlasticGui
{
    public static class CreateRepSpecFromUri
    {
        public static RepositorySpec GetRepSpecFromUri(Uri uri)
        {
            string server = PlasticLink.GetParameter(uri, "server");
            string repository = PlasticLink.GetParameter(uri, "repository");

            if (string.IsNullOrEmpty(server) || string.IsNullOrEmpty(repository))
                return null;

            return RepositorySpec.BuildFromNameAndResolvedServer(repository, server);
        }
    }
}
