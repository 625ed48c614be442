/*
 * Builds the top of the history details: a properties header, a comment panel and a two-segment
 * Diff/Annotate selector, above a horizontal separator. The Set methods fill the properties and
 * comment from the selected history object and make the panel visible. The selector appears only
 * for item revisions and is hidden for move and removal entries. Changing the selected segment
 * calls the listener's OnModeChanged. SelectedSegment lets callers read or set the segment, whose
 * indexes are DIFF_SEGMENT and ANNOTATE_SEGMENT.
 */
using System;

using Avalonia.Controls;
using Avalonia.Layout;

using Codice.CM.Common;
using Codice.Client.Common;
using PlasticGui;

using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;

namespace PlasticAvalonia.WorkspaceWindow.Views.History.Details
{
    internal class HistoryHeaderPanel : DockPanel
    {
        internal interface IModeChangeListener
        {
            void OnModeChanged();
        }

        internal int SelectedSegment
        {
            get { return mButtonGroup.SelectedSegment; }
            set { mButtonGroup.SelectedSegment = value; }
        }
        internal PropertiesHeaderPanel PropertiesPanel { get { return mPropertiesPanel; } }

        /// <summary>
        /// These indexes follow the order the segments are added in: Diff first, Annotate second.
        /// </summary>
        internal const int DIFF_SEGMENT = 0;
        internal const int ANNOTATE_SEGMENT = 1;

        internal HistoryHeaderPanel(
            RepositorySpec repSpec,
            IModeChangeListener listener,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs) {
            mListener = listener;
            // The panels are assigned through out parameters because readonly fields can only be
            // set in the constructor. Passing them as out from here lets the helper fill them.
            BuildComponents(
                repSpec,
                launchDiffs,
                out mPropertiesPanel,
                out mCommentsPanel,
                out mButtonGroup);
        }

        internal void Dispose()
        {
            mPropertiesPanel.Dispose();
            mCommentsPanel.Dispose();
            mButtonGroup.Dispose();

            mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                mButtonGroup, ButtonGroup_SelectedSegmentChanged);
        }

        internal void SetHistoryRevision(HistoryRevision historyRevision)
        {
            SetData(historyRevision);
            // The selector shows only when the revision type is ItemRevision; every other type
            // hides it.
            mButtonGroup.IsVisible = historyRevision.Type == EnumRevisionType.ItemRevision;
        }

        internal void SetMoveRealizationInfo(
            MoveRealizationInfo moveRealizationInfo)
        {
            SetData(moveRealizationInfo);
            mButtonGroup.IsVisible = false;
        }

        internal void SetRemovedRealizationInfo(
            RemovedRealizationInfo removedRealizationInfo)
        {
            SetData(removedRealizationInfo);
            mButtonGroup.IsVisible = false;
        }

        /// <summary>
        /// Only hides the panel. The next Set call makes it visible again through SetData.
        /// </summary>
        internal void Hide()
        {
            IsVisible = false;
        }

        void SetData(RepObjectInfo repObjectInfo)
        {
            mPropertiesPanel.UpdateSelectedObject(repObjectInfo, null);
            mCommentsPanel.SetComment(repObjectInfo.Comment, false);
            IsVisible = true;
        }

        void ButtonGroup_SelectedSegmentChanged(object sender, EventArgs e)
        {
            mListener.OnModeChanged();
        }

        void BuildComponents(
            RepositorySpec repSpec,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            out PropertiesHeaderPanel propertiesPanel,
            out HistoryCommentsPanel commentsPanel,
            out ButtonGroup buttonGroup)
        {
            propertiesPanel = new PropertiesHeaderPanel(
                repSpec, launchDiffs, 42, true, true, true);

            commentsPanel = new HistoryCommentsPanel();
            commentsPanel.Margin = new Avalonia.Thickness(0, 10, 0, 0);

            DockPanel infoDockPanel = new DockPanel
            {
                Margin = new Avalonia.Thickness(10),
            };

            infoDockPanel.AddChildren(
                propertiesPanel,
                null,
                commentsPanel,
                null,
                CreateSelectorButtonsPanel(out buttonGroup));

            this.AddChildren(
                null,
                null,
                infoDockPanel,
                null,
                Separators.CreateHorizontalSeparator());
        }

        Panel CreateSelectorButtonsPanel(out ButtonGroup buttonGroup)
        {
            StackPanel buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop * 2,
            };

            buttonGroup = ButtonGroups.CreateButtonGroup();
            buttonGroup.AddSegments(new[] {
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffButtonText),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.AnnotateButtonText)});
            // Diff is preselected before the handler is attached, so this initial selection does
            // not reach the listener.
            buttonGroup.SelectedSegment = DIFF_SEGMENT;

            // Stays hidden until SetHistoryRevision receives an item revision.
            buttonGroup.IsVisible = false;

            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                buttonGroup, ButtonGroup_SelectedSegmentChanged);

            buttons.Children.Add(buttonGroup);

            return buttons;
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the catcher is ready when
        /// CreateSelectorButtonsPanel registers the handler during construction.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly HistoryCommentsPanel mCommentsPanel;
        readonly PropertiesHeaderPanel mPropertiesPanel;
        readonly ButtonGroup mButtonGroup;

        readonly IModeChangeListener mListener;
    }
}
