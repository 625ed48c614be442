// Stand-in for the client library's secured path: a path of a repository with the group of
// branches its permissions apply to.
using System.Collections.Generic;

namespace Codice.CM.Common
{
    public class SecuredPathInfo
    {
        public string Path { get; set; }
        public List<long> BranchIds { get; set; } = new List<long>();
    }
}
