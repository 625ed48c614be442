// Stand-in for the GUI library's list of recently opened workspaces: the paths kept in the GUI
// settings file, most recent first, matched against the known workspaces and capped in length.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Topbar
{
    public class RecentWorkspacesList
    {
        public RecentWorkspacesList(int maxCount, List<WorkspaceInfo> allWorkspaces)
        {
            mMaxCount = maxCount;

            foreach (string path in PlasticGuiConfig.Get().Configuration.RecentWorkspaces)
            {
                WorkspaceInfo wkInfo = allWorkspaces.FirstOrDefault(
                    wk => string.Equals(wk.ClientPath, path, StringComparison.Ordinal));

                if (wkInfo != null)
                    mWorkspaces.Add(wkInfo);
            }

            Trim();
        }

        public void Add(WorkspaceInfo wkInfo)
        {
            mWorkspaces.RemoveAll(wk => string.Equals(
                wk.ClientPath, wkInfo.ClientPath, StringComparison.Ordinal));
            mWorkspaces.Insert(0, wkInfo);

            Trim();
        }

        public void Save()
        {
            PlasticGuiConfig config = PlasticGuiConfig.Get();
            config.Configuration.RecentWorkspaces = mWorkspaces.Select(wk => wk.ClientPath).ToList();
            config.Save();
        }

        public List<WorkspaceInfo> AsList()
        {
            return new List<WorkspaceInfo>(mWorkspaces);
        }

        void Trim()
        {
            if (mWorkspaces.Count > mMaxCount)
                mWorkspaces.RemoveRange(mMaxCount, mWorkspaces.Count - mMaxCount);
        }

        readonly List<WorkspaceInfo> mWorkspaces = new List<WorkspaceInfo>();
        readonly int mMaxCount;
    }
}
