/*
 * Wraps a RepObjectAttributesList with an add-attribute button and a progress area, and passes the
 * owner's calls on to that list. In section mode the content sits inside a collapsible section
 * together with an empty-state row. Otherwise it sits under an optional bold label, with no
 * empty-state row. A change of bounds updates the maximum width of the attribute panels, and
 * Dispose clears the list and detaches the button's click handler.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticAvalonia.Ui;

using Codice.CM.Common;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes
{
    class RepObjectAttributesPanel : DockPanel
    {
        /// <summary>
        /// Exposes the inner list and its empty-state controls; the empty-state controls are null
        /// unless the panel was built as a section.
        /// </summary>
        internal RepObjectAttributesList AttributesList { get { return mAttributesList; } }
        internal Control EmptyStateRow { get { return mEmptyStateRow; } }
        internal TextBlock EmptyStateMessage { get { return mEmptyStateMessage; } }

        internal RepObjectAttributesPanel(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            bool showLabel = true,
            bool bShowAsSection = false)
        {
            BuildComponents(
                repSpec,
                workspaceWindow,
                window,
                showLabel,
                bShowAsSection,
                out mAttributesList,
                out mAddButton,
                out mEmptyStateRow,
                out mEmptyStateMessage,
                out mSectionExpander);
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mAttributesList.UpdateRepositorySpec(repSpec);
        }

        internal void UpdateInfo(long objId)
        {
            // The whole panel hides for -1, and the list clears itself for the same value.
            IsVisible = objId != -1;
            mAttributesList.UpdateInfo(objId);
        }

        internal void Clear()
        {
            mAttributesList.Clear();
        }

        internal void SetSectionTitle(string title)
        {
            // Works only in section mode; otherwise the expander is null.
            DetailsSectionExpander.SetHeaderText(mSectionExpander, title);
        }

        internal void Refresh()
        {
            mAttributesList.Refresh();
        }

        internal void Dispose()
        {
            mAttributesList.Clear();
            mEventExceptionsCatcher.UnsetClickEvent(mAddButton, AddButton_Click);
        }

        void AddButton_Click(object sender, EventArgs e)
        {
            mAttributesList.AddAttribute();
        }

        /// <summary>
        /// Every bounds change makes each attribute panel take the new width as its maximum.
        /// </summary>
        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property == Visual.BoundsProperty)
                mAttributesList.UpdateAttributePanelMaxWidths();
        }

        /// <summary>
        /// The empty-state row is built before the content because the list needs it. In section
        /// mode the method returns early, so showLabel and the horizontal margin are ignored.
        /// </summary>
        void BuildComponents(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            bool showLabel,
            bool bShowAsSection,
            out RepObjectAttributesList attributesList,
            out Button applyAttributesButton,
            out Control emptyStateRow,
            out TextBlock emptyStateMessage,
            out Expander sectionExpander)
        {
            ClipToBounds = true;
            VerticalAlignment = VerticalAlignment.Top;

            // Null unless the panel is built as a section. The list then skips every empty-state
            // update.
            emptyStateRow = null;
            emptyStateMessage = null;
            sectionExpander = null;

            if (bShowAsSection)
                emptyStateRow = BuildEmptyStateRow(out emptyStateMessage);

            Control contentControl = CreateAttributesArea(
                repSpec, workspaceWindow, window,
                emptyStateRow, emptyStateMessage,
                out attributesList, out applyAttributesButton);

            if (bShowAsSection)
            {
                sectionExpander = DetailsSectionExpander.Build(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ExtendedInfoAttributes),
                    contentControl);

                Children.Add(sectionExpander);
                return;
            }

            Margin = new Thickness(8, 0);

            if (showLabel)
            {
                TextBlock attributesLabel = TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.ExtendedInfoAttributes));

                attributesLabel.FontWeight = FontWeight.Bold;
                attributesLabel.Margin = new Thickness(2, 3, 0, 6);
                DockPanel.SetDock(attributesLabel, Dock.Top);
                Children.Add(attributesLabel);
            }

            Children.Add(contentControl);
        }

        Control CreateAttributesArea(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            Control emptyStateRow,
            Control emptyStateMessage,
            out RepObjectAttributesList attributesList,
            out Button applyAttributesButton)
        {
            StackPanel outerStackPanel = new StackPanel();

            if (emptyStateRow != null)
                outerStackPanel.Children.Add(emptyStateRow);

            DockPanel dockPanel = new DockPanel();

            applyAttributesButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.AddAttributeButton));

            // Registered through the exceptions catcher and removed in Dispose.
            mEventExceptionsCatcher.SetClickEvent(
                applyAttributesButton,
                AddButton_Click);

            applyAttributesButton.HorizontalAlignment = HorizontalAlignment.Left;
            applyAttributesButton.MinHeight = 24;
            applyAttributesButton.Padding = new Thickness(6, 2);
            applyAttributesButton.Margin = new Thickness(2, 4, 4, 4);

            // Minimum height and label height are set to zero, so the area adds no fixed space
            // below the button.
            ValidationArea validationArea = new ValidationArea();
            validationArea.MinHeight = 0;
            validationArea.Label.Height = 0;

            // Progress for every attribute operation on this list is shown in this area.
            IProgressControls progressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label);

            attributesList = new RepObjectAttributesList(
                applyAttributesButton,
                emptyStateRow,
                emptyStateMessage,
                repSpec,
                progressControls,
                workspaceWindow,
                window);

            dockPanel.AddChildren(null, applyAttributesButton, validationArea);

            // Order from top to bottom: empty-state row, attribute panels, then the button row.
            outerStackPanel.Children.Add(attributesList);
            outerStackPanel.Children.Add(dockPanel);
            return outerStackPanel;
        }

        /// <summary>
        /// The message starts hidden, and the list shows it only once a load returns no attributes.
        /// The border's minimum height keeps the row's space even while the message is hidden.
        /// </summary>
        static Control BuildEmptyStateRow(out TextBlock emptyStateMessage)
        {
            emptyStateMessage = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.NoAttributes));

            emptyStateMessage.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.ValidationErrorText);
            emptyStateMessage.TextWrapping = TextWrapping.Wrap;
            emptyStateMessage.TextAlignment = TextAlignment.Left;
            emptyStateMessage.VerticalAlignment = VerticalAlignment.Center;
            emptyStateMessage.IsVisible = false;

            return new Border
            {
                MinHeight = EMPTY_STATE_HEIGHT,
                Margin = new Thickness(2, 0, 0, 0),
                Padding = new Thickness(0, 0, 0, 4),
                Child = emptyStateMessage
            };
        }

        /// <summary>
        /// Minimum height, in pixels, of the empty-state row.
        /// </summary>
        internal const int EMPTY_STATE_HEIGHT = 28;

        readonly Button mAddButton;
        readonly RepObjectAttributesList mAttributesList;
        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher = new AppUiFramework.Exceptions.EventExceptionsCatcher();
        readonly Control mEmptyStateRow;
        readonly TextBlock mEmptyStateMessage;
        readonly Expander mSectionExpander;
    }
}
