// Stand-in for the GUI library's topbar branch list split in sections: the main branch, the
// branches the workspace was lately on (most recent first) and the others; a text filter narrows
// all sections.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList
{
    public class ClassifiedBranchesList
    {
        public BranchInfo MainBranch { get; private set; }
        public List<BranchInfo> RecentBranches { get; private set; }
        public List<BranchInfo> OtherBranches { get; private set; }

        public bool IsMainBranchVisible { get { return MainBranch != null; } }
        public bool AreRecentBranchesVisible { get { return RecentBranches.Count > 0; } }
        public bool AreOtherBranchesVisible { get { return OtherBranches.Count > 0; } }

        public ClassifiedBranchesList(
            List<BranchInfo> branches,
            List<Guid> recentBranchGuids,
            Guid mainBranchGuid)
        {
            mMainBranch = branches.FirstOrDefault(b => b.GUID == mainBranchGuid);

            mRecentBranches = recentBranchGuids
                .Where(g => g != mainBranchGuid)
                .Select(g => branches.FirstOrDefault(b => b.GUID == g))
                .Where(b => b != null)
                .ToList();

            mOtherBranches = branches
                .Where(b => b != mMainBranch && !mRecentBranches.Contains(b))
                .ToList();

            ApplyFilter(new Filter(string.Empty));
        }

        public void ApplyFilter(Filter filter)
        {
            MainBranch = mMainBranch != null && filter.MatchFull(mMainBranch.Name) ? mMainBranch : null;
            RecentBranches = mRecentBranches.Where(b => filter.MatchFull(b.Name)).ToList();
            OtherBranches = mOtherBranches.Where(b => filter.MatchFull(b.Name)).ToList();
        }

        readonly BranchInfo mMainBranch;
        readonly List<BranchInfo> mRecentBranches;
        readonly List<BranchInfo> mOtherBranches;
    }
}
