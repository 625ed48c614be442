// Stands in for the client library's object specs shown to the user: br:, cs: or lb: and the
// object, then @ and the repository spec.
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class SpecGenerator
    {
        public SpecGenerator(RepositoryInfo repInfo)
        {
            mRepInfo = repInfo;
        }

        /// <summary>
        /// The changeset the user typed (its number) in the generator's repository.
        /// </summary>
        public ChangesetSpec GenChangesetSpec(
            bool bIsRelative, string changeset, UnityOrgResolver orgResolver)
        {
            long changesetId;
            if (!long.TryParse(changeset.Trim(), out changesetId))
                throw new CmClientException("'{0}' is not a changeset number.", changeset);

            return new ChangesetSpec(changesetId, RepositorySpec.BuildFromNameAndResolvedServer(
                mRepInfo.Name, orgResolver.ResolveServer(mRepInfo.Server)));
        }

        public static string GetSpecFromRepObjectInfo(
            RepositorySpec repSpec,
            RepObjectInfo repObject,
            WorkspaceInfo wkInfo,
            UnityOrgResolver orgResolver)
        {
            return string.Format("{0}@{1}@{2}",
                GetObjectSpec(repObject), repSpec.Name, orgResolver.ResolveServer(repSpec.Server));
        }

        static string GetObjectSpec(RepObjectInfo repObject)
        {
            if (repObject is BranchInfo)
                return "br:" + ((BranchInfo)repObject).BranchName;

            if (repObject is MarkerInfo)
                return "lb:" + ((MarkerInfo)repObject).Name;

            return "cs:" + ((ChangesetInfo)repObject).ChangesetId;
        }

        readonly RepositoryInfo mRepInfo;
    }
}
