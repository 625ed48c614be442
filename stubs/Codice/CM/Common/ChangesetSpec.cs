// Stands in for the client library's changeset spec: a changeset number in a repository.
namespace Codice.CM.Common
{
    public class ChangesetSpec
    {
        public long csNumber;
        public RepositorySpec repSpec;

        public ChangesetSpec(long changesetNumber, RepositorySpec repositorySpec)
        {
            csNumber = changesetNumber;
            repSpec = repositorySpec;
        }
    }
}
