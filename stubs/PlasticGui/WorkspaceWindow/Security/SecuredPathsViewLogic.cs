// Stand-in for the GUI library's logic of a repository's secured paths: each path with the
// group of branches it applies to, kept by the stand-in server.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Security
{
    public class SecuredPathsViewLogic
    {
        public class EditBranchGroupDialogResult
        {
            public long[] BranchIds { get; set; }
            public bool Canceled { get; set; }
        }

        public SecuredPathsViewLogic(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        public List<SecuredPathInfo> GetSecuredPaths()
        {
            return StandInServer.Store.Load(mRepSpec).SecuredPaths;
        }

        public void AddSecuredPath(string path)
        {
            StandInServer.Store.Update(mRepSpec, data =>
            {
                if (!data.SecuredPaths.Any(p => p.Path == path))
                    data.SecuredPaths.Add(new SecuredPathInfo { Path = path });
                return data.SecuredPaths.Count;
            });
        }

        public void ApplyBranchGroup(SecuredPathInfo securedPath, EditBranchGroupDialogResult result)
        {
            if (result.Canceled)
                return;

            StandInServer.Store.Update(mRepSpec, data =>
            {
                SecuredPathInfo stored = data.SecuredPaths.First(p => p.Path == securedPath.Path);
                stored.BranchIds = result.BranchIds.ToList();
                securedPath.BranchIds = stored.BranchIds;
                return stored;
            });
        }

        readonly RepositorySpec mRepSpec;
    }
}
