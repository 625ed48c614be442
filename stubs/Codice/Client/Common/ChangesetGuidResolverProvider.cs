// Stands in for the client library's holder of the shared resolver from changeset GUIDs to
// changesets; setting none drops the one kept.
namespace Codice.Client.Common
{
    public interface IChangesetGuidResolver
    {
    }

    public static class ChangesetGuidResolverProvider
    {
        public static void Set(IChangesetGuidResolver resolver)
        {
            mResolver = resolver;
        }

        static IChangesetGuidResolver mResolver;
    }
}
