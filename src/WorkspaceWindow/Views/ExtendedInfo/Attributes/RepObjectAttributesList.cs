/*
 * Shows the attributes of one repository object as a wrapping set of AttributePanel controls
 * inside a scroll viewer. UpdateInfo and Refresh ask AttributesPanelOperations to load the
 * attributes, and the results come back through Fill and the button enable/disable calls. This
 * class then sets its own visibility and, when the owner gave them, the visibility of the owner's
 * empty-state row and message. An object id of -1 stands for no object.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Attributes;
using AttributesPanelOperations = PlasticGui.WorkspaceWindow.Attributes.AttributesPanelOperations;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes
{
    class RepObjectAttributesList : ScrollViewer, AttributePanel.IAttributesPanel, AttributesPanelOperations.IAttributesPanel
    {
        internal long ObjId { get { return mObjId; } }

        internal RepObjectAttributesList(
            Control addButton,
            Control emptyStateRow,
            Control emptyStateMessage,
            RepositorySpec repSpec,
            IProgressControls progressControls,
            IWorkspaceWindow workspaceWindow,
            Window window)
        {
            mAddButton = addButton;
            mEmptyStateRow = emptyStateRow;
            mEmptyStateMessage = emptyStateMessage;
            mRepSpec = repSpec;
            mProgressControls = progressControls;
            mWorkspaceWindow = workspaceWindow;
            mWindow = window;

            BuildComponents(out mAttributesArea);
            IsVisible = false;
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        internal void UpdateInfo(long objId)
        {
            // -1 clears the panels. Asking again for the object already shown does nothing;
            // Refresh forces a reload.
            if (objId == -1)
            {
                Clear();
                return;
            }

            if (mObjId == objId)
                return;

            mObjId = objId;
            // Old panels are removed before the request, so the previous object's attributes are
            // not shown while the new ones load.
            ClearAttributePanels();

            AttributesPanelOperations.Refresh(
                mRepSpec, mObjId, mProgressControls, this);
        }

        internal void Clear()
        {
            mObjId = -1;
            ClearAttributePanels();
        }

        internal void Refresh()
        {
            if (mObjId == -1)
                return;

            AttributesPanelOperations.Refresh(
                mRepSpec, mObjId, mProgressControls, this);
        }

        /// <summary>
        /// Declared async void, so any exception raised here is caught and passed to the handler,
        /// since no caller can observe it.
        /// </summary>
        internal async void AddAttribute()
        {
            try
            {
                ApplyAttributeData applyAttributeData = await
                    ApplyAttributeDialog.ApplyAttributeAsync(
                        mRepSpec, mWorkspaceWindow, mWindow);

                AttributesPanelOperations.ApplyAttribute(
                    mRepSpec, mObjId, applyAttributeData, mProgressControls, this);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Each panel is capped at the viewer width less 4. Nothing is changed before layout gives
        /// the control a positive width.
        /// </summary>
        internal void UpdateAttributePanelMaxWidths()
        {
            double bodyWidth = Bounds.Width - 4;
            if (bodyWidth <= 0)
                return;

            foreach (Control control in mAttributesArea.Children)
            {
                if (control is AttributePanel attributePanel)
                    attributePanel.MaxWidth = bodyWidth;
            }
        }

        /// <summary>
        /// Null or an empty array hides the list and shows both the empty row and its message. Any
        /// attributes hide both and show the list, with one panel per realization.
        /// </summary>
        void AttributesPanelOperations.IAttributesPanel.Fill(AttributeRealizationInfo[] attributeRealizations)
        {
            ClearAttributePanels();

            bool bHasNoAttributes = attributeRealizations == null || attributeRealizations.Length == 0;

            IsVisible = !bHasNoAttributes;
            SetEmptyStateVisibility(bHasNoAttributes, bHasNoAttributes);

            if (bHasNoAttributes)
                return;

            double bodyWidth = Bounds.Width - 4;

            foreach (AttributeRealizationInfo attributeRealization in attributeRealizations)
            {
                AttributePanel attributePanel = new AttributePanel(
                    mRepSpec, attributeRealization,
                    mProgressControls, this,
                    mWorkspaceWindow, mWindow);

                // A width of zero or less means layout has not run yet. In that case the panels
                // are left uncapped until UpdateAttributePanelMaxWidths runs.
                if (bodyWidth > 0)
                    attributePanel.MaxWidth = bodyWidth;

                mAttributesArea.Children.Add(attributePanel);
            }
        }

        void AttributesPanelOperations.IAttributesPanel.EnableApplyAttributesButton()
        {
            mAddButton.IsEnabled = true;
        }

        void AttributesPanelOperations.IAttributesPanel.DisableApplyAttributesButton()
        {
            mAddButton.IsEnabled = false;
        }

        /// <summary>
        /// Removing the last panel leaves the list in the same empty state that Fill shows for no
        /// attributes.
        /// </summary>
        void AttributePanel.IAttributesPanel.RemovePanel(AttributePanel attributePanel)
        {
            mAttributesArea.Children.Remove(attributePanel);

            bool bHasAttributes = mAttributesArea.Children.Count > 0;
            if (bHasAttributes)
                return;

            IsVisible = false;
            SetEmptyStateVisibility(true, true);
        }

        /// <summary>
        /// The panels wrap at their own widths here, so a loaded name needs no relayout.
        /// </summary>
        void AttributePanel.IAttributesPanel.ResizeAttributePanels()
        {
        }

        /// <summary>
        /// Each panel is disposed before it is removed. The empty row stays visible but its message
        /// is hidden, so the space is kept while a load is running.
        /// </summary>
        void ClearAttributePanels()
        {
            foreach (Control control in mAttributesArea.Children)
                (control as AttributePanel)?.Dispose();

            mAttributesArea.Children.Clear();
            IsVisible = false;
            SetEmptyStateVisibility(true, false);
        }

        void SetEmptyStateVisibility(
            bool bIsRowVisible, bool bIsMessageVisible)
        {
            // Both are null when the owner does not show an empty state, so this does nothing.
            if (mEmptyStateRow == null || mEmptyStateMessage == null)
                return;

            mEmptyStateRow.IsVisible = bIsRowVisible;
            mEmptyStateMessage.IsVisible = bIsMessageVisible;
        }

        void BuildComponents(out WrapPanel attributesArea)
        {
            attributesArea = new WrapPanel();
            Content = attributesArea;
        }

        /// <summary>
        /// -1 after Clear or UpdateInfo(-1), which Refresh treats as nothing to load.
        /// </summary>
        long mObjId;
        RepositorySpec mRepSpec;

        readonly WrapPanel mAttributesArea;
        readonly Control mAddButton;
        readonly Control mEmptyStateRow;
        readonly Control mEmptyStateMessage;
        readonly IProgressControls mProgressControls;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly Window mWindow;
    }
}
