// Stand-in for the GUI library's logic of the branch group editor: the branch ids of the group
// being edited, added through the branch picker and removed by selection; closing without OK
// gives back the group as it was.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Security
{
    public class EditBranchGroupDialogLogic
    {
        public interface IEditBranchGroupDialog
        {
            void SetupBranchesView(List<long> branches);
            List<long> ShowBranchSelectionDialog();
            List<long> GetSelectedBranches();
        }

        public EditBranchGroupDialogLogic(
            IEditBranchGroupDialog dialog,
            SecuredPathsViewLogic securedPathsViewLogic)
        {
            mDialog = dialog;
        }

        public void SetBranchGroup(SecuredPathInfo branchGroup)
        {
            mOriginalBranchIds = branchGroup == null ? new List<long>() : branchGroup.BranchIds.ToList();
            mBranchIds = new List<long>(mOriginalBranchIds);
            mDialog.SetupBranchesView(mBranchIds);
        }

        public long[] GetBranchIds()
        {
            return mBranchIds.ToArray();
        }

        public void OnAddBranchButtonClick()
        {
            List<long> chosen = mDialog.ShowBranchSelectionDialog();

            if (chosen == null)
                return;

            mBranchIds.AddRange(chosen.Where(id => !mBranchIds.Contains(id)));
            mDialog.SetupBranchesView(mBranchIds);
        }

        public void OnDeleteBranchButtonClick()
        {
            List<long> selected = mDialog.GetSelectedBranches();

            if (selected.Count == 0)
                return;

            mBranchIds.RemoveAll(selected.Contains);
            mDialog.SetupBranchesView(mBranchIds);
        }

        public void OnOkButtonClick()
        {
            mbAccepted = true;
        }

        public void OnBranchGroupDialogClose()
        {
            if (mbAccepted)
                return;

            mBranchIds = new List<long>(mOriginalBranchIds);
        }

        List<long> mOriginalBranchIds = new List<long>();
        List<long> mBranchIds = new List<long>();
        bool mbAccepted;

        readonly IEditBranchGroupDialog mDialog;
    }
}
