/*
 * Holds the tooltip popups a shape may own: the branch tooltip, which is readable through
 * BranchShapeTooltipPopup, and a general one kept private. Each setter also adds its popup to the
 * shape's logical children. The base Dispose reaches DisposeTooltipPopup, which disposes whichever
 * of the two were set.
 */
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Popups;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes
{
    internal abstract partial class BrExShape
    {
        // The hover tooltip of a branch shape, and of a changeset or a label.
        internal BranchShapeTooltipPopup BranchShapeTooltipPopup
        {
            get { return mBranchShapeTooltipPopup; }
        }

        protected void SetBranchShapeTooltipPopup(BranchShapeTooltipPopup popup)
        {
            mBranchShapeTooltipPopup = popup;
            LogicalChildren.Add(popup);
        }

        protected void SetTooltipPopup(BrExShapeTooltipPopup popup)
        {
            mTooltipPopup = popup;
            LogicalChildren.Add(popup);
        }

        partial void DisposeTooltipPopup()
        {
            // Either popup may never be set; a changeset sets only the general one.
            if (mBranchShapeTooltipPopup != null)
                mBranchShapeTooltipPopup.Dispose();

            if (mTooltipPopup != null)
                mTooltipPopup.Dispose();
        }

        BranchShapeTooltipPopup mBranchShapeTooltipPopup;
        BrExShapeTooltipPopup mTooltipPopup;
    }
}
