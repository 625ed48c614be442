/*
 * Wraps the details grid in a top-bordered panel and feeds its preview panel a descriptor for the
 * selected tree node. A node passed to ShowFSAttributes is always remembered, but the descriptor
 * is built only while the view is open. OnViewOpened replays the remembered node, so a selection
 * made while the view was closed still shows when it reopens.
 */
using Avalonia.Controls;

using Codice.CM.Common;
using AppUiFramework.ControlBuilder;
using ImagesGui.ItemPreview.Descriptors;
using PlasticAvalonia.WorkspaceWindow.Views.Details.Preview;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Details
{
    internal class DetailsPanel : Panel
    {
        internal    PreviewPanel PreviewPanel { get { return mPreviewPanel; } }

        internal DetailsPanel(
            WorkspaceInfo wkInfo,
            IPreviewDescriptorBuilder previewDescriptorBuilder,
            System.Action onCloseAction)
        {
            mWkInfo = wkInfo;
            mPreviewDescriptorBuilder = previewDescriptorBuilder;
            BuildComponents(onCloseAction);
        }

        internal void Dispose()
        {
            mPreviewPanel.Dispose();
            mDetailsGrid.Dispose();
        }

        internal void ShowFSAttributes(
            IPlasticTreeNode node)
        {
            // The node is stored before the visibility check so that OnViewOpened can show it
            // later.
            mSelectedNode = node;

            if (!mIsVisible)
                return;

            SetFSAttributes(node);
        }

        internal void OnViewOpened()
        {
            mIsVisible = true;

            if (mSelectedNode == null)
                return;

            SetFSAttributes(mSelectedNode);
        }

        internal void OnViewClosed()
        {
            mIsVisible = false;
        }

        /// <summary>
        /// Clears the preview and forgets the node, so a later OnViewOpened shows nothing until a
        /// new node arrives.
        /// </summary>
        internal void CleanDetails()
        {
            mPreviewPanel.CleanPreviewDescriptor();
            mSelectedNode = null;
        }

        void SetFSAttributes(IPlasticTreeNode node)
        {
            PreviewDescriptor descriptor = mPreviewDescriptorBuilder.GetPreviewDescriptor(node);

            mPreviewPanel.SetPreviewDescriptorFSAttributesMode(descriptor);
        }

        void BuildComponents(System.Action onCloseAction)
        {
            // The properties panel has to exist first, because the preview panel is built with it.
            // Both are then handed to DetailsGrid for placement.
            mPropertiesPanel = new PropertiesPanel();
            mPreviewPanel = new PreviewPanel(
                mWkInfo, mPropertiesPanel);

            mDetailsGrid = new DetailsGrid(
                mPreviewPanel, mPropertiesPanel, onCloseAction);

            // A thickness of 0,1,0,0 draws only a top line above the grid.
            Border detailsBorder = Borders.CreateBorder(
                mDetailsGrid, new Avalonia.Thickness(0, 1, 0, 0));
            Children.Add(detailsBorder);
        }

        bool mIsVisible;
        DetailsGrid mDetailsGrid;
        PreviewPanel mPreviewPanel;
        PropertiesPanel mPropertiesPanel;
        IPlasticTreeNode mSelectedNode;

        readonly WorkspaceInfo  mWkInfo;

        readonly IPreviewDescriptorBuilder mPreviewDescriptorBuilder;
    }
}
