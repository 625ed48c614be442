// Stand-in for the GUI library's branch list split in sections: the main branch, the secondary
// branches in the order given (recent or ancestor ones) and the others; the source branch of a
// merge is left out, and a text filter narrows all sections.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.BranchesList
{
    public class ClassifiedBranchesList
    {
        public BranchInfo MainBranch { get; private set; }
        public List<BranchInfo> SecondaryBranches { get; private set; }
        public List<BranchInfo> OtherBranches { get; private set; }

        public bool IsMainBranchVisible { get { return MainBranch != null; } }
        public bool AreSecondaryBranchesVisible { get { return SecondaryBranches.Count > 0; } }
        public bool AreOtherBranchesVisible { get { return OtherBranches.Count > 0; } }

        public ClassifiedBranchesList(
            List<BranchInfo> branches,
            List<Guid> secondaryBranchGuids,
            Guid mainBranchGuid,
            long sourceBranchId)
        {
            List<BranchInfo> candidates = branches.Where(b => b.Id != sourceBranchId).ToList();

            mMainBranch = candidates.FirstOrDefault(b => b.GUID == mainBranchGuid);

            mSecondaryBranches = secondaryBranchGuids
                .Where(g => g != mainBranchGuid)
                .Select(g => candidates.FirstOrDefault(b => b.GUID == g))
                .Where(b => b != null)
                .ToList();

            mOtherBranches = candidates
                .Where(b => b != mMainBranch && !mSecondaryBranches.Contains(b))
                .ToList();

            ApplyFilter(new Filter(string.Empty));
        }

        public void ApplyFilter(Filter filter)
        {
            MainBranch = mMainBranch != null && filter.MatchFull(mMainBranch.Name) ? mMainBranch : null;
            SecondaryBranches = mSecondaryBranches.Where(b => filter.MatchFull(b.Name)).ToList();
            OtherBranches = mOtherBranches.Where(b => filter.MatchFull(b.Name)).ToList();
        }

        readonly BranchInfo mMainBranch;
        readonly List<BranchInfo> mSecondaryBranches;
        readonly List<BranchInfo> mOtherBranches;
    }
}
