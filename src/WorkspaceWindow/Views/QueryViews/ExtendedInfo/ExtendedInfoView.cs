/*
 * Shows the properties and attributes panels for the object selected in a query view, and keeps
 * them in step with that selection. A factory picks the layout: properties only, both panels split
 * by a draggable splitter, or attributes only under a header with a close button when a container
 * is passed. Callers push the selection through UpdateSelectedObject, Refresh and Clear, which
 * forward to whichever panels were built. Before the selection changes, callers can call
 * CheckDirtyComments so that unsaved comment edits are offered for saving. Dispose releases the
 * panels and the close button handler.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.CM.Common;

using PlasticGui;
using PlasticAvalonia.WorkspaceWindow.Views.Attributes;
using PlasticAvalonia.WorkspaceWindow.Views.Properties;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.ExtendedInfo
{
    internal class ExtendedInfoView : DockPanel
    {
        internal const int MIN_WIDTH = 300;
        internal const double DEFAULT_WIDTH_RATIO = 0.25;

        /// <summary>
        /// No container is passed, so this layout shows both the properties and the attributes
        /// panels.
        /// </summary>
        internal static ExtendedInfoView Build(
            Codice.CM.Common.RepositorySpec repSpec, IWorkspaceWindow workspaceWindow, Window window)
        {
            return new ExtendedInfoView(repSpec, workspaceWindow, window,
                showAttributes: true);
        }

        /// <summary>
        /// With showAttributes false and no container, only the properties panel is built.
        /// </summary>
        internal static ExtendedInfoView BuildForAttributesView(
            Codice.CM.Common.RepositorySpec repSpec, IWorkspaceWindow workspaceWindow, Window window)
        {
            return new ExtendedInfoView(repSpec, workspaceWindow, window,
                showAttributes: false);
        }

        /// <summary>
        /// With a container, the result has a header with a close button and only the attributes
        /// panel. Without a container, it matches Build.
        /// </summary>
        internal static ExtendedInfoView BuildForShelvesView(
            Codice.CM.Common.RepositorySpec repSpec, IWorkspaceWindow workspaceWindow, Window window,
            IExtendedInfoViewContainer extendedInfoViewContainer = null)
        {
            return new ExtendedInfoView(repSpec, workspaceWindow, window,
                showAttributes: true, extendedInfoViewContainer);
        }

        private ExtendedInfoView(
            Codice.CM.Common.RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            bool showAttributes,
            IExtendedInfoViewContainer extendedInfoViewContainer = null)
        {
            // Stored before the components are built, so CloseButton_Click has its target from the
            // start. The close button only exists when this is non-null.
            mExtendedInfoViewContainer = extendedInfoViewContainer;

            BuildComponents(repSpec, workspaceWindow, window, showAttributes, extendedInfoViewContainer);
        }

        /// <summary>
        /// Asks the user only when there is a properties panel and its comment is dirty. Declining
        /// leaves the edit unsaved in the panel.
        /// </summary>
        internal void CheckDirtyComments()
        {
            if (mPropertiesPanel == null)
                return;

            if (!mPropertiesPanel.IsCommentDirty)
                return;

            if (!UserWantsSaveComments())
                return;

            mPropertiesPanel.SaveComments();
        }

        internal void UpdateSelectedObject(
            Codice.CM.Common.RepositorySpec repSpec, RepObjectInfo selectedObjectInfo)
        {
            // The skip needs a properties panel, so an attributes-only view refreshes even for the
            // same instance. A dirty comment also forces a refresh of the same object.
            if (object.ReferenceEquals(mSelectedObjectInfo, selectedObjectInfo) &&
                mPropertiesPanel != null && !mPropertiesPanel.IsCommentDirty)
                return;

            mSelectedObjectInfo = selectedObjectInfo;

            if (mPropertiesPanel != null)
            {
                mPropertiesPanel.UpdateRepositorySpec(repSpec);
                mPropertiesPanel.Update(selectedObjectInfo);
            }

            if (mAttributesPanel != null)
            {
                mAttributesPanel.UpdateRepositorySpec(repSpec);
                // When an attributes panel exists, selectedObjectInfo must be a non-null
                // ObjectInRepInfo, or the cast or the Id access throws.
                mAttributesPanel.Update(((ObjectInRepInfo)selectedObjectInfo).Id);
            }
        }

        internal void Refresh()
        {
            if (mPropertiesPanel != null)
                mPropertiesPanel.Refresh();

            if (mAttributesPanel != null)
                mAttributesPanel.Refresh();
        }

        internal void Clear()
        {
            if (mPropertiesPanel != null)
                mPropertiesPanel.Clear();

            if (mAttributesPanel != null)
                mAttributesPanel.Clear();

            // Clearing the remembered selection keeps the next UpdateSelectedObject from being
            // skipped as a repeat.
            mSelectedObjectInfo = null;
        }

        internal void Dispose()
        {
            if (mPropertiesPanel != null)
                mPropertiesPanel.Dispose();

            if (mAttributesPanel != null)
                mAttributesPanel.Dispose();

            if (mCloseButton != null)
                mCloseButton.UnsetClickEvent(CloseButton_Click, mEventsTranslator);
        }

        internal interface IExtendedInfoViewContainer
        {
            void CloseExtendedInfoView();
        }

        /// <summary>
        /// Only reachable when the header was built, which requires a non-null container.
        /// </summary>
        private void CloseButton_Click(object sender, EventArgs e)
        {
            mExtendedInfoViewContainer.CloseExtendedInfoView();
        }

        private static bool UserWantsSaveComments()
        {
            // Returns the dialog's answer. The third label is the save button's text.
            return Codice.Client.Common.GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveCommentsCaption),
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveCommentsMessage),
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveCommentButton));
        }

        private void BuildComponents(
            Codice.CM.Common.RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            bool showAttributes,
            IExtendedInfoViewContainer extendedInfoViewContainer)
        {
            // The header is added before the content. As the DockPanel's last child, the content
            // then fills the space left below the header.
            Panel headerArea = null;

            if (extendedInfoViewContainer != null)
            {
                headerArea = BuildAttributesHeaderArea();
                DockPanel.SetDock(headerArea, Dock.Top);
                Children.Add(headerArea);
            }

            Children.Add(BuildContentArea(
                repSpec, workspaceWindow, window, showAttributes,
                showProperties: extendedInfoViewContainer == null));
        }

        private Panel BuildAttributesHeaderArea()
        {
            DockPanel result = new DockPanel();

            result.Margin = ControlBuilder.Margin.DefaultTop;

            TextBlock title = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.AttributesView));
            title.VerticalAlignment = VerticalAlignment.Center;
            title.Margin = new Avalonia.Thickness(10, 5);
            ControlBuilder.TextBlocks.AddH5Class(title);

            mCloseButton = ControlBuilder.Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.ButtonClose),
                PlasticLocalization.GetString(PlasticLocalization.Name.Close));
            mCloseButton.HorizontalAlignment = HorizontalAlignment.Right;
            mCloseButton.Margin = new Avalonia.Thickness(0, 0, 10, 0);

            mCloseButton.SetClickEvent(CloseButton_Click, mEventsTranslator);

            Control separator = ControlBuilder.Separators.CreateHorizontalSeparator();
            separator.Margin = ControlBuilder.Margin.DefaultTop;

            // Holds the localised title, the close button and a separator under them.
            result.AddChildren(
                null, title, null, mCloseButton, separator);

            return result;
        }

        private Grid BuildContentArea(
            Codice.CM.Common.RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            bool showAttributes,
            bool showProperties)
        {
            Grid result = new Grid();

            // Row layout with both panels: 0 = properties (star, min 200), 1 = splitter (auto), 2
            // = attributes (star, min 150). With only one panel, it sits in row 0.
            int attributesPanelGridRow = 0;

            if (showProperties)
            {
                result.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Star)
                {
                    MinHeight = 200
                });

                mPropertiesPanel = new PropertiesPanel(repSpec, workspaceWindow);
                Grid.SetRow(mPropertiesPanel, 0);

                result.Children.Add(mPropertiesPanel);
            }

            // The splitter is added only when both panels share the grid. It moves the attributes
            // panel to row 2.
            if (showProperties && showAttributes)
            {
                result.RowDefinitions.Add(new RowDefinition(1, GridUnitType.Auto));
                GridSplitter splitter = ControlBuilder.Splitters.CreateHorizontalSplitter();
                Grid.SetRow(splitter, 1);
                result.Children.Add(splitter);
                attributesPanelGridRow = 2;
            }

            if (!showAttributes)
                return result;

            RowDefinition attributesRowDefinition = new RowDefinition(1, GridUnitType.Star)
            {
                MinHeight = 150
            };

            // Attributes alone get a fixed 380 height in place of the star size. The MinHeight of
            // 150 still applies.
            if (!showProperties)
            {
                attributesRowDefinition.Height = new GridLength(380);
            }

            result.RowDefinitions.Add(attributesRowDefinition);

            mAttributesPanel = new AttributesPanel(repSpec, workspaceWindow, window);
            Grid.SetRow(mAttributesPanel, attributesPanelGridRow);
            result.Children.Add(mAttributesPanel);

            return result;
        }

        private RepObjectInfo mSelectedObjectInfo;
        private Button mCloseButton;

        private PropertiesPanel mPropertiesPanel;
        private AttributesPanel mAttributesPanel;

        /// <summary>
        /// One instance serves both attaching and detaching the close button handler, so Dispose
        /// can remove what was added.
        /// </summary>
        private readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        private const double HEADER_AREA_HEIGHT = 62;
        private readonly IExtendedInfoViewContainer mExtendedInfoViewContainer;
    }
}
