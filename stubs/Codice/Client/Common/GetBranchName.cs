// Stand-in for the client library's short name of a branch: the last part of its full name.
namespace Codice.Client.Common
{
    public static class GetBranchName
    {
        public static string FromFullBranchName(string fullBranchName)
        {
            if (string.IsNullOrEmpty(fullBranchName))
                return string.Empty;

            return fullBranchName.Substring(fullBranchName.LastIndexOf('/') + 1);
        }
    }
}
