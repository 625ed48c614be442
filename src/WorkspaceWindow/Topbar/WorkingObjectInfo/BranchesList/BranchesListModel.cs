/*
 * Flattens a ClassifiedBranchesList into one list for display. A SectionInfo header goes before
 * each visible group: the main branch first, then recent branches, then other branches. The list
 * is rebuilt from scratch at construction and after every filter; errors are only recorded through
 * the settable Exception.
 */
using System;
using System.Collections.Generic;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList;

namespace PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList
{
    internal class BranchesListModel
    {
        readonly ClassifiedBranchesList mBranchesList;

        internal IEnumerable<object> ItemsSource { get { return mInnerList; } }

        /// <summary>
        /// Headers count as entries, so a visible section makes the list non-empty even when its
        /// branch collection is empty.
        /// </summary>
        internal bool IsEmpty { get { return mInnerList.Count == 0; } }
        internal bool HasErrors { get { return Exception != null; } }

        internal Exception Exception { get; set; }

        readonly List<object> mInnerList = new List<object>();

        /// <summary>
        /// Leaves the source null, so BuildInnerList keeps the list empty and IsEmpty stays true.
        /// </summary>
        internal BranchesListModel() { }

        internal BranchesListModel(ClassifiedBranchesList branchesList)
        {
            mBranchesList = branchesList;
            BuildInnerList();
        }

        internal void ApplyFilter(Filter filter)
        {
            // With a null source the filter is skipped, but the list is still cleared by the
            // rebuild.
            mBranchesList?.ApplyFilter(filter);
            BuildInnerList();
        }

        /// <summary>
        /// Example: main branch visible, two recent branches, others hidden gives [header, main,
        /// header, recent1, recent2], a Count of 5.
        /// </summary>
        internal void BuildInnerList()
        {
            mInnerList.Clear();

            if (mBranchesList == null)
                return;

            if (mBranchesList.IsMainBranchVisible)
            {
                mInnerList.Add(new SectionInfo { SectionName = PlasticLocalization.GetString(PlasticLocalization.Name.BranchesListMainBranchName) });
                mInnerList.Add(mBranchesList.MainBranch);
            }

            if (mBranchesList.AreRecentBranchesVisible)
            {
                mInnerList.Add(new SectionInfo { SectionName = PlasticLocalization.GetString(PlasticLocalization.Name.BranchesListRecentBranchesName) });
                mInnerList.AddRange(mBranchesList.RecentBranches);
            }

            if (mBranchesList.AreOtherBranchesVisible)
            {
                mInnerList.Add(new SectionInfo { SectionName = PlasticLocalization.GetString(PlasticLocalization.Name.BranchesListOtherBranchesName) });
                mInnerList.AddRange(mBranchesList.OtherBranches);
            }
        }
    }
}
