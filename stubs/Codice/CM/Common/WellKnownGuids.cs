// Stand-in for the client library's well-known object guids (the main branch's).
using System;

namespace Codice.CM.Common
{
    public static class WellKnownGuids
    {
        public static readonly Guid MainBranch = new Guid("00000000-0000-0000-0000-00000000000a");
    }
}
