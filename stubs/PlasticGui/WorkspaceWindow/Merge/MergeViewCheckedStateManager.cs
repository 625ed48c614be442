// Stands in for the GUI library's checked entries of a merge view that offers check boxes: the unchecked paths kept across recalculations.
using System.Collections.Generic;

using Codice.Client.BaseCommands.Merge;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeViewCheckedStateManager
    {
        public void Save(MergeChangesTree tree)
        {
            mUnchecked.Clear();
            foreach (MergeChangesCategory category in tree.Categories)
                foreach (MergeChangeInfo change in category.Changes)
                    if (!change.IsChecked())
                        mUnchecked.Add(change.GetPath());
        }

        public void Restore(MergeChangesTree tree)
        {
            foreach (MergeChangesCategory category in tree.Categories)
                foreach (MergeChangeInfo change in category.Changes)
                    change.UpdateCheckedState(!mUnchecked.Contains(change.GetPath()));
        }

        readonly HashSet<string> mUnchecked = new HashSet<string>();
    }
}
