/*
 * Tracks which branch explorer shapes are selected, keeping branches, changesets, labels and merge
 * links in four separate lists. SelectShape applies one click. Picking a branch, changeset or
 * label clears the other kinds; with multi-selection it toggles the shape within its own kind. A
 * merge link always replaces the whole selection. Each change sets or clears the shape's
 * IsSelected flag and asks its Visual to redraw. After SelectShape or UpdateSelectedShapes, the
 * focus listener receives the single selected object's draw info, or null when zero or several
 * objects are selected.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.BranchExplorer;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    internal class BranchExplorerSelection
    {
        private List<VirtualShape> mSelectedBranches = new List<VirtualShape>();
        private List<VirtualShape> mSelectedChangesets = new List<VirtualShape>();
        private List<VirtualShape> mSelectedLabels = new List<VirtualShape>();
        private List<VirtualShape> mSelectedLinks = new List<VirtualShape>();

        /// <summary>
        /// Notified at the end of every SelectShape with a non-null shape and every
        /// UpdateSelectedShapes call.
        /// </summary>
        private readonly IBranchExplorerFocusListener mFocusListener;

        internal BranchExplorerSelection(IBranchExplorerFocusListener objectFocusListener)
        {
            mFocusListener = objectFocusListener;
        }

        internal bool HasSelectedBranches()
        {
            return mSelectedBranches.Count > 0;
        }

        internal bool HasSelectedChangesets()
        {
            // True only when at least one changeset is selected and none of them is the checkout
            // changeset; two selected with one checkout gives false.
            if (mSelectedChangesets.Count == 0)
                return false;

            foreach (VirtualShape selectedChangeset in mSelectedChangesets)
            {
                if (((ChangesetDrawInfo)selectedChangeset.DrawInfo).IsCheckoutChangeset)
                    return false;
            }

            return true;
        }

        internal bool HasSelectedLabels()
        {
            return mSelectedLabels.Count > 0;
        }

        internal bool HasSelectedLinks()
        {
            return mSelectedLinks.Count > 0;
        }
        
        internal bool IsCheckoutChangesetSelected()
        {
            // True only when exactly one changeset is selected and it is the checkout changeset.
            if (mSelectedChangesets.Count != 1)
                return false;

            return ((ChangesetDrawInfo)mSelectedChangesets[0].DrawInfo).IsCheckoutChangeset;
        }

        internal int GetSelectedBranchesCount()
        {
            return mSelectedBranches.Count;
        }

        internal int GetSelectedChangesetsCount()
        {
            return mSelectedChangesets.Count;
        }

        internal int GetSelectedLabelsCount()
        {
            return mSelectedLabels.Count;
        }

        internal int GetSelectedLinksCount()
        {
            return mSelectedLinks.Count;
        }

        internal int GetSelectedObjectsCount()
        {
            return mSelectedBranches.Count + mSelectedChangesets.Count +
                mSelectedLabels.Count + mSelectedLinks.Count;
        }

        /// <summary>
        /// Picks the first object in priority order: branches, then a lone checkout changeset, then
        /// changesets, labels and links; null when nothing qualifies. The checkout check is needed
        /// because HasSelectedChangesets is false for a checkout changeset. With two changesets
        /// where one is the checkout, both changeset checks fail and labels and links are tried.
        /// </summary>
        internal ObjectDrawInfo GetSingleSelectedObject()
        {
            if (HasSelectedBranches())
                return GetSelectedBranches()[0];

            if (IsCheckoutChangesetSelected())
                return GetSelectedChangesets()[0];

            if (HasSelectedChangesets())
                return GetSelectedChangesets()[0];

            if (HasSelectedLabels())
                return GetSelectedLabels()[0];

            if (HasSelectedLinks())
                return GetSelectedLinks()[0];

            return null;
        }

        /// <summary>
        /// These getters cast DrawInfo to the type of their list, relying on each list holding only
        /// shapes of one ShapeType, as SelectShape and UpdateSelectedShapes route them.
        /// </summary>
        internal List<BranchDrawInfo> GetSelectedBranches()
        {
            List<BranchDrawInfo> result = new List<BranchDrawInfo>();

            foreach (VirtualShape shape in mSelectedBranches)
                result.Add((BranchDrawInfo)shape.DrawInfo);

            return result;
        }

        internal List<ChangesetDrawInfo> GetSelectedChangesets()
        {
            List<ChangesetDrawInfo> result = new List<ChangesetDrawInfo>();

            foreach (VirtualShape shape in mSelectedChangesets)
                result.Add((ChangesetDrawInfo)shape.DrawInfo);

            return result;
        }

        internal List<LabelDrawInfo> GetSelectedLabels()
        {
            List<LabelDrawInfo> result = new List<LabelDrawInfo>();

            foreach (VirtualShape shape in mSelectedLabels)
                result.Add((LabelDrawInfo)shape.DrawInfo);

            return result;
        }

        internal List<LinkDrawInfo> GetSelectedLinks()
        {
            List<LinkDrawInfo> result = new List<LinkDrawInfo>();

            foreach (VirtualShape shape in mSelectedLinks)
                result.Add((LinkDrawInfo)shape.DrawInfo);

            return result;
        }

        internal List<ObjectDrawInfo> GetSelectedObjects()
        {
            // The order is branches, changesets, labels, then links.
            List<ObjectDrawInfo> result = new List<ObjectDrawInfo>();

            result.AddRange(GetSelectedBranches());
            result.AddRange(GetSelectedChangesets());
            result.AddRange(GetSelectedLabels());
            result.AddRange(GetSelectedLinks());

            return result;
        }

        internal List<VirtualShape> GetSelectedShapes()
        {
            // Unlike GetSelectedObjects, changesets come before branches here.
            List<VirtualShape> result = new List<VirtualShape>();

            result.AddRange(mSelectedChangesets);
            result.AddRange(mSelectedBranches);
            result.AddRange(mSelectedLabels);
            result.AddRange(mSelectedLinks);

            return result;
        }

        internal void UpdateSelectedShapes(List<VirtualShape> newSelectedShapes)
        {
            // Old shapes are unflagged and redrawn. The new shapes are only sorted into the lists
            // by ShapeType, so their IsSelected flags and visuals stay as the caller left them,
            // and other types are dropped. Unlike SelectShape, kinds may mix here.
            ClearSelectedShapes();

            foreach (VirtualShape virtualShape in newSelectedShapes)
            {
                switch (virtualShape.ShapeType)
                {
                    case ShapeType.Changeset:
                        mSelectedChangesets.Add(virtualShape);
                        break;
                    case ShapeType.Branch:
                        mSelectedBranches.Add(virtualShape);
                        break;
                    case ShapeType.Label:
                        mSelectedLabels.Add(virtualShape);
                        break;
                    case ShapeType.MergeLink:
                        mSelectedLinks.Add(virtualShape);
                        break;
                }
            }

            // The listener gets the draw info of the first shape passed in when exactly one object
            // was kept.
            mFocusListener.OnFocusChanged(GetSelectedObjectsCount() != 1 ? 
                                              null : newSelectedShapes[0].DrawInfo);
        }

        internal void SelectShape(
            VirtualShape shape, bool isMultiSelection)
        {
            // A null shape changes nothing and does not notify the listener.
            if (shape == null)
                return;

            switch (shape.ShapeType)
            {
                case ShapeType.Changeset:
                    SelectChangeset(shape, isMultiSelection);
                    break;
                case ShapeType.Branch:
                    SelectBranch(shape, isMultiSelection);
                    break;
                case ShapeType.Label:
                    SelectLabel(shape, isMultiSelection);
                    break;
                case ShapeType.MergeLink:
                    SelectLink(shape);
                    break;
                default:
                    // Any other shape type only drops the selected links; the rest of the
                    // selection stays.
                    ClearSelectedLinks();
                    break;
            }

            // Passes the clicked shape's draw info when exactly one object is selected afterwards,
            // and null otherwise.
            mFocusListener.OnFocusChanged(GetSelectedObjectsCount() != 1 ? 
                                              null : shape.DrawInfo);
        }

        void SelectChangeset(VirtualShape changeset, bool isMultiSelection)
        {
            // Branches, labels and links are dropped even under multi-selection. A multi-selection
            // click on an already selected changeset toggles it off; a plain click replaces the
            // current changesets.
            ClearSelectedBranches();
            ClearSelectedLabels();
            ClearSelectedLinks();

            if (isMultiSelection && changeset.IsSelected)
            {
                UnSelectSingleChangeset(changeset);
                return;
            }

            if (!isMultiSelection)
                ClearSelectedChangesets();

            SelectSingleChangeset(changeset);
        }

        void SelectSingleChangeset(VirtualShape changeset)
        {
            changeset.IsSelected = true;
            mSelectedChangesets.Add(changeset);
            InvalidateVisualShapes(mSelectedChangesets);
        }

        /// <summary>
        /// Redraws while the shape is still in the list, so its visual repaints as unselected, then
        /// removes it.
        /// </summary>
        void UnSelectSingleChangeset(VirtualShape changeset)
        {
            changeset.IsSelected = false;
            InvalidateVisualShapes(mSelectedChangesets);
            mSelectedChangesets.Remove(changeset);
        }

        /// <summary>
        /// Same rules as SelectChangeset, applied to branches.
        /// </summary>
        void SelectBranch(VirtualShape branch, bool isMultiSelection)
        {
            ClearSelectedChangesets();
            ClearSelectedLabels();
            ClearSelectedLinks();

            if (isMultiSelection && branch.IsSelected)
            {
                UnSelectSingleBranch(branch);
                return;
            }

            if (!isMultiSelection)
                ClearSelectedBranches();

            SelectSingleBranch(branch);
        }

        void SelectSingleBranch(VirtualShape branch)
        {
            branch.IsSelected = true;
            mSelectedBranches.Add(branch);
            InvalidateVisualShapes(mSelectedBranches);
        }

        void UnSelectSingleBranch(VirtualShape branch)
        {
            branch.IsSelected = false;
            InvalidateVisualShapes(mSelectedBranches);
            mSelectedBranches.Remove(branch);
        }

        /// <summary>
        /// Same rules as SelectChangeset, applied to labels.
        /// </summary>
        void SelectLabel(VirtualShape label, bool isMultiSelection)
        {
            ClearSelectedChangesets();
            ClearSelectedBranches();
            ClearSelectedLinks();

            if (isMultiSelection && label.IsSelected)
            {
                UnSelectSingleLabel(label);
                return;
            }

            if (!isMultiSelection)
                ClearSelectedLabels();

            SelectSingleLabel(label);
        }

        void SelectSingleLabel(VirtualShape label)
        {
            label.IsSelected = true;
            mSelectedLabels.Add(label);
            InvalidateVisualShapes(mSelectedLabels);
        }

        void UnSelectSingleLabel(VirtualShape label)
        {
            label.IsSelected = false;
            InvalidateVisualShapes(mSelectedLabels);
            mSelectedLabels.Remove(label);
        }

        /// <summary>
        /// Merge links have no multi-selection: everything else is cleared before the link is
        /// added.
        /// </summary>
        void SelectLink(VirtualShape mergeLink)
        {
            ClearSelectedShapes();
            SelectSingleLink(mergeLink);
        }

        void SelectSingleLink(VirtualShape mergeLink)
        {
            mergeLink.IsSelected = true;
            mSelectedLinks.Add(mergeLink);
            InvalidateVisualShapes(mSelectedLinks);
        }

        void ClearSelectedShapes()
        {
            ClearSelectedChangesets();
            ClearSelectedBranches();
            ClearSelectedLabels();
            ClearSelectedLinks();
        }

        /// <summary>
        /// Flags are cleared and visuals invalidated before the list is emptied, because
        /// InvalidateVisualShapes walks the list.
        /// </summary>
        void ClearSelectedChangesets()
        {
            foreach (VirtualShape selectedChangeset in mSelectedChangesets)
                selectedChangeset.IsSelected = false;

            InvalidateVisualShapes(mSelectedChangesets);
            mSelectedChangesets.Clear();
        }

        void ClearSelectedBranches()
        {
            foreach (VirtualShape selectedBranch in mSelectedBranches)
                selectedBranch.IsSelected = false;

            InvalidateVisualShapes(mSelectedBranches);
            mSelectedBranches.Clear();
        }

        void ClearSelectedLabels()
        {
            foreach (VirtualShape selectedLabel in mSelectedLabels)
                selectedLabel.IsSelected = false;

            InvalidateVisualShapes(mSelectedLabels);
            mSelectedLabels.Clear();
        }

        void ClearSelectedLinks()
        {
            foreach (VirtualShape selectedLink in mSelectedLinks)
                selectedLink.IsSelected = false;

            InvalidateVisualShapes(mSelectedLinks);
            mSelectedLinks.Clear();
        }

        static void InvalidateVisualShapes(
            List<VirtualShape> virtualShapes)
        {
            foreach (VirtualShape virtualShape in virtualShapes)
            {
                // A shape without a Visual has nothing to redraw, so it is skipped.
                if (virtualShape.Visual == null)
                    continue;

                virtualShape.Visual.InvalidateVisual();
            }
        }
    }
}
