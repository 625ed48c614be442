/*
 * Flattens a classified branch list into one ordered sequence of section headers and branch
 * objects for a list control to show. The constructor and ApplyFilter both rebuild that sequence,
 * so ItemsSource reflects a filter only after one of them has run. The parameterless constructor
 * leaves the sequence empty and has no source list. Exception is set from outside and is the only
 * input to HasErrors.
 */
using System;
using System.Collections.Generic;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchesList;

namespace PlasticAvalonia.WorkspaceWindow.BranchesList
{
    internal class BranchesListModel
    {
        /// <summary>
        /// ItemsSource exposes the same list instance that BuildInnerList clears and refills, not a
        /// copy.
        /// </summary>
        internal IEnumerable<object> ItemsSource => mInnerList;
        internal ClassifiedBranchesList ClassifiedBranchesList => mBranchesList;

        internal bool IsEmpty => mInnerList.Count == 0;
        internal bool HasErrors => Exception != null;
        internal Exception Exception { get; set; }

        internal BranchesListModel()
        {
        }

        internal BranchesListModel(
            ClassifiedBranchesList branchesList,
            string secondarySectionName)
        {
            mBranchesList = branchesList;
            mSecondarySectionName = secondarySectionName;

            BuildInnerList();
        }

        internal void ApplyFilter(Filter filter)
        {
            // With no source list the filter is skipped, and the rebuild below yields an empty
            // list.
            mBranchesList?.ApplyFilter(filter);

            BuildInnerList();
        }

        /// <summary>
        /// Output order is fixed: codeline header and main branch, then secondary header and
        /// branches, then other header and branches. For example, with only the main branch and two
        /// other branches visible, the list holds five items.
        /// </summary>
        internal void BuildInnerList()
        {
            mInnerList.Clear();

            if (mBranchesList == null)
                return;

            if (mBranchesList.IsMainBranchVisible)
            {
                mInnerList.Add(new SectionInfo()
                {
                    SectionName = PlasticLocalization.GetString(PlasticLocalization.Name.SectionCodeline),
                });
                mInnerList.Add(mBranchesList.MainBranch);
            }

            // The secondary section is left out when no section name was supplied, even if its
            // branches are visible.
            if (mBranchesList.AreSecondaryBranchesVisible && mSecondarySectionName != null)
            {
                mInnerList.Add(new SectionInfo()
                {
                    SectionName = mSecondarySectionName,
                });

                mInnerList.AddRange(mBranchesList.SecondaryBranches);
            }

            if (mBranchesList.AreOtherBranchesVisible)
            {
                mInnerList.Add(new SectionInfo()
                {
                    SectionName = PlasticLocalization.GetString(PlasticLocalization.Name.SectionOtherBranches),
                });

                mInnerList.AddRange(mBranchesList.OtherBranches);
            }
        }

        readonly List<object> mInnerList = new List<object>();

        readonly ClassifiedBranchesList mBranchesList;
        readonly string mSecondarySectionName;
    }
}
