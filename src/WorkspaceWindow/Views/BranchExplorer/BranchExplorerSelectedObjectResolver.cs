/*
 * Resolves the current Branch Explorer selection into repository object infos, making one
 * Plastic.API query per object with the stored repository spec. Selection kinds are checked in a
 * fixed order: branches, then changesets, then labels. Only the first kind found is counted or
 * returned, even if others are also selected. The selection object is fixed at construction, while
 * UpdateRepositorySpec changes the spec used by all later queries.
 */
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.CM.Common;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    internal class BranchExplorerSelectedObjectResolver
    {
        internal BranchExplorerSelectedObjectResolver(
            RepositorySpec repSpec,
            BranchExplorerSelection selection)
        {
            mRepSpec = repSpec;
            mSelectionHandler = selection;
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        /// <summary>
        /// Uses the same priority as GetSelectedObjects and returns 0 when nothing is selected.
        /// </summary>
        internal int GetSelectedObjectsCount()
        {
            if (mSelectionHandler.HasSelectedBranches())
            {
                return mSelectionHandler.GetSelectedBranchesCount();
            }

            if (mSelectionHandler.HasSelectedChangesets())
            {
                return mSelectionHandler.GetSelectedChangesetsCount();
            }

            if (mSelectionHandler.HasSelectedLabels())
            {
                return mSelectionHandler.GetSelectedLabelsCount();
            }

            return 0;
        }

        /// <summary>
        /// Returns null, not an empty list, when no branch, changeset or label is selected.
        /// </summary>
        internal IList<RepObjectInfo> GetSelectedObjects()
        {
            if (mSelectionHandler.HasSelectedBranches())
            {
                // OfType casts to RepObjectInfo and drops any null infos the API returned. ToArray
                // gives a fixed-size list.
                return GetSelectedBranches().OfType<RepObjectInfo>().ToArray();
            }

            if (mSelectionHandler.HasSelectedChangesets())
            {
                return GetSelectedChangesets().OfType<RepObjectInfo>().ToArray();
            }

            if (mSelectionHandler.HasSelectedLabels())
            {
                return GetSelectedLabels().OfType<RepObjectInfo>().ToArray();
            }
            return null;
        }

        internal RepObjectInfo GetFirstSelectedObject()
        {
            IList<RepObjectInfo> objects = GetSelectedObjects();

            // Covers both the null from an empty selection and an empty result list.
            if (objects == null || objects.Count == 0)
                return null;

            return objects[0];
        }

        internal List<BranchInfo> GetSelectedBranches()
        {
            var result = new List<BranchInfo>();

            // One server call is made per selected branch, and results keep the selection's order.
            foreach (BranchDrawInfo drawInfo in mSelectionHandler.GetSelectedBranches())
            {
                result.Add(Plastic.API.GetBranchInfo(
                    mRepSpec, drawInfo.Guid));
            }

            return result;
        }

        internal List<ChangesetInfo> GetSelectedChangesets()
        {
            var result = new List<ChangesetInfo>();

            foreach (ChangesetDrawInfo drawInfo in mSelectionHandler.GetSelectedChangesets())
            {
                result.Add(Plastic.API.GetChangesetInfo(
                    mRepSpec, drawInfo.Guid));
            }

            return result;
        }

        internal List<MarkerExtendedInfo> GetSelectedLabels()
        {
            var result = new List<MarkerExtendedInfo>();

            foreach (LabelDrawInfo drawInfo in mSelectionHandler.GetSelectedLabels())
            {
                // A drawn label group can hold several labels. Each one becomes its own entry,
                // fetched separately and paired with the same draw info, so it shares that group's
                // branch.
                foreach (long labelId in GetLabelsIds(drawInfo.Labels))
                {
                    MarkerInfo markerInfo = Plastic.API.GetMarkerInfo(
                        mRepSpec, labelId);

                    result.Add(BranchExplorerObjectResolver.GetMarkerExtendedInfo(
                        drawInfo, markerInfo));
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the ids in array order. An empty array gives an empty list.
        /// </summary>
        static List<long> GetLabelsIds(BrExLabel[] labels)
        {
            var result = new List<long>();

            foreach (BrExLabel label in labels)
            {
                result.Add(label.Id);
            }

            return result;
        }

        /// <summary>
        /// Not readonly, because UpdateRepositorySpec replaces it after construction.
        /// </summary>
        RepositorySpec mRepSpec;
        readonly BranchExplorerSelection mSelectionHandler;
    }
}
