// Stands in for the client library's difference of one contributor of a conflict from the ancestor: the item's path, its revision and the ancestor's.
using Codice.CM.Common;

namespace Codice.Client.BaseCommands.Merge
{
    public class ConflictContributorDiff
    {
        public string Path { get; private set; }
        public RevisionInfo RevInfo { get; private set; }
        public RevisionInfo Base { get; private set; }

        public ConflictContributorDiff(string path, RevisionInfo revInfo, RevisionInfo baseRevInfo)
        {
            Path = path;
            RevInfo = revInfo;
            Base = baseRevInfo;
        }
    }
}
