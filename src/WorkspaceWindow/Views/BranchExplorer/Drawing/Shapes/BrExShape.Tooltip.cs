using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Popups;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes
{
    internal abstract partial class BrExShape
    {
        // The hover tooltip of a branch shape; the other shapes have none.
        internal BranchShapeTooltipPopup BranchShapeTooltipPopup
        {
            get { return mBranchShapeTooltipPopup; }
        }

        protected void SetBranchShapeTooltipPopup(BranchShapeTooltipPopup popup)
        {
            mBranchShapeTooltipPopup = popup;
            LogicalChildren.Add(popup);
        }

        partial void DisposeTooltipPopup()
        {
            if (mBranchShapeTooltipPopup != null)
                mBranchShapeTooltipPopup.Dispose();
        }

        BranchShapeTooltipPopup mBranchShapeTooltipPopup;
    }
}
