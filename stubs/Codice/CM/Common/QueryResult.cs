// Stand-in for the client library's query result: one list of rows per repository asked.
using System.Collections;

namespace Codice.CM.Common
{
    public class QueryResult
    {
        public RepositoryInfo[] RepInfos { get; set; }
        public IList[] Result { get; set; }
    }
}
