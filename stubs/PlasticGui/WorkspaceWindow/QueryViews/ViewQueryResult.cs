// Stand-in for the GUI library's query result rows: the objects of one repository as they are,
// or each object with its repository when the rows come from several.
using System.Collections;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public static class ViewQueryResult
    {
        public class ExtendedRepObjectInfo
        {
            public RepObjectInfo RepObjectInfo { get; private set; }
            public RepositorySpec RepSpec { get; private set; }

            public ExtendedRepObjectInfo(RepObjectInfo repObjectInfo, RepositorySpec repSpec)
            {
                RepObjectInfo = repObjectInfo;
                RepSpec = repSpec;
            }
        }

        public static List<object> BuildRepObjectInfos(QueryResult queryResult)
        {
            List<object> result = new List<object>();

            foreach (IList rows in queryResult.Result)
            {
                foreach (object row in rows)
                    result.Add(row);
            }

            return result;
        }

        public static List<object> BuildExtendedRepObjectInfos(QueryResult queryResult)
        {
            List<object> result = new List<object>();

            for (int i = 0; i < queryResult.Result.Length; i++)
            {
                RepositorySpec repSpec = queryResult.RepInfos[i].GetRepSpec();

                foreach (RepObjectInfo row in queryResult.Result[i])
                    result.Add(new ExtendedRepObjectInfo(row, repSpec));
            }

            return result;
        }
    }
}
