// Stand-in for the GUI library's links to repository objects, one form for all:
// plastic://KIND?server=S&repository=R[&name=value...], KIND being repository, file, diff or review;
// app=gluon asks for the companion app.
using System;
using System.Text;
using System.Web;

using Codice.CM.Common;

namespace PlasticGui
{
    public static class PlasticLink
    {
        public const string SCHEME = "plastic";

        public const string REPOSITORY = "repository";
        public const string FILE = "file";
        public const string DIFF = "diff";
        public const string REVIEW = "review";

        // nameValues: name, value, name, value...; null values are left out.
        public static string Build(string kind, RepositorySpec repSpec, params string[] nameValues)
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat("{0}://{1}?server={2}&repository={3}", SCHEME, kind,
                Uri.EscapeDataString(repSpec.Server), Uri.EscapeDataString(repSpec.Name));

            for (int i = 0; i + 1 < nameValues.Length; i += 2)
            {
                if (nameValues[i + 1] != null)
                    result.AppendFormat("&{0}={1}", nameValues[i], Uri.EscapeDataString(nameValues[i + 1]));
            }

            return result.ToString();
        }

        // Null when the text is no link.
        public static Uri Parse(string text)
        {
            Uri result;
            if (!Uri.TryCreate(text, UriKind.Absolute, out result) || result.Scheme != SCHEME)
                return null;

            return result;
        }

        public static string GetKind(Uri uri)
        {
            return uri.Host;
        }

        public static string GetParameter(Uri uri, string name)
        {
            return HttpUtility.ParseQueryString(uri.Query)[name];
        }
    }
}
