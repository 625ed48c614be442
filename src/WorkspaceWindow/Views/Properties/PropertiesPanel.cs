/*
 * Stacks a properties header above a CommentsPanel and sends the same repository spec and selected
 * object to both. The selected object is remembered so Refresh can replay it. Clear goes through
 * the same update with null, which clears both child panels instead of updating them. As a
 * CalculateChangesetMetadata panel it shows the RepObject carried by the metadata it receives.
 */
using Avalonia.Controls;

using Codice.CM.Common;
using Codice.Client.Common.EventTracking;

using PlasticGui;
using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.Diff.Type;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;

namespace PlasticAvalonia.WorkspaceWindow.Views.Properties
{
    internal class PropertiesPanel : DockPanel, CalculateChangesetMetadata.IPanel
    {
        internal PropertiesHeaderPanel HeaderPanel { get { return mHeaderPanel; } }
        internal CommentsPanel CommentsPanel { get { return mCommentsPanel; } }

        internal PropertiesPanel(
            RepositorySpec repSpec,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow,
            bool bIsObjectLinkClickable = true,
            bool bFillCommentArea = false)
        {
            BuildComponents(repSpec, launchDiffs, workspaceWindow, bIsObjectLinkClickable,
                bFillCommentArea, out mHeaderPanel, out mCommentsPanel);
        }

        /// <summary>
        /// Releases the comments panel's click handlers, then the header panel.
        /// </summary>
        internal void Dispose()
        {
            mCommentsPanel.Dispose();
            mHeaderPanel.Dispose();
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mHeaderPanel.UpdateRepositorySpec(repSpec);
            mCommentsPanel.UpdateRepositorySpec(repSpec);
        }

        /// <summary>
        /// Replaying the same object keeps an edit in progress: CommentsPanel stores the draft
        /// under the object's GUID and then restores it for that same GUID.
        /// </summary>
        internal void Refresh()
        {
            UpdateSelectedObject(mSelectedObject);
        }

        internal void Clear()
        {
            UpdateSelectedObject(null);
        }

        internal void UpdateSelectedObject(RepObjectInfo selectedObject)
        {
            mSelectedObject = selectedObject;

            // Null must not reach CommentsPanel.UpdateSelectedObject, which dereferences the
            // object, so both children are cleared instead.
            if (selectedObject == null)
            {
                mHeaderPanel.Clear();
                mCommentsPanel.Clear();
                return;
            }

            mHeaderPanel.UpdateSelectedObject(selectedObject, null);
            mCommentsPanel.UpdateSelectedObject(selectedObject);
        }

        /// <summary>
        /// A null RepObject in the metadata clears the panel through the null branch of
        /// UpdateSelectedObject.
        /// </summary>
        void CalculateChangesetMetadata.IPanel.Fill(DiffViewObjectMetadata metadata)
        {
            UpdateSelectedObject(metadata.RepObject);
        }

        private void BuildComponents(
            RepositorySpec repSpec,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow,
            bool bIsObjectLinkClickable,
            bool bFillCommentArea,
            out PropertiesHeaderPanel headerPanel,
            out CommentsPanel commentsPanel)
        {
            // ClipToBounds keeps a tall comment area from drawing outside the panel.
            Margin = new Avalonia.Thickness(10);
            ClipToBounds = true;

            headerPanel = new PropertiesHeaderPanel(repSpec, launchDiffs,
                32, bIsObjectLinkClickable,
                false, true);

            commentsPanel = new CommentsPanel(
                repSpec, workspaceWindow, bFillCommentArea);

            this.AddChildren(headerPanel, null, commentsPanel, null, null);
        }

        /// <summary>
        /// Last object passed to UpdateSelectedObject, possibly null; Refresh reuses it.
        /// </summary>
        RepObjectInfo mSelectedObject;

        readonly PropertiesHeaderPanel mHeaderPanel;
        readonly CommentsPanel mCommentsPanel;
    }
}
