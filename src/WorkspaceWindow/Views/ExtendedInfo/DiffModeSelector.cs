/*
 * Wraps a two-segment ButtonGroup and forwards its segment-changed event to the listener without
 * arguments, so the listener reads SelectedSegment itself. The handler is attached through an
 * EventExceptionsCatcher in the constructor. Dispose detaches it through the same catcher and only
 * then disposes the group.
 */
using System;

using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using PlasticGui;
using AvaloniaControlBuilder = AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo
{
    /// <summary>
    /// Segmented toggle of a branch's details: its differences (segment 0) or only the changes
    /// still pending to integrate (segment 1). The listener hears every change of segment.
    /// </summary>
    internal class DiffModeSelector : Panel
    {
        internal interface IDiffModeListener
        {
            void SelectedSegmentChanged();
        }

        /// <summary>
        /// Segment indexes follow the order in which AddSegments receives the titles.
        /// </summary>
        internal const int DIFFERENCES_SEGMENT = 0;
        internal const int PENDING_TO_INTEGRATE_SEGMENT = 1;

        internal int SelectedSegment { get { return mButtonGroup.SelectedSegment; } }
        internal ButtonGroup ButtonGroup { get { return mButtonGroup; } }

        internal DiffModeSelector(IDiffModeListener listener)
        {
            mListener = listener;

            mButtonGroup = AvaloniaControlBuilder.ButtonGroups.CreateButtonGroup();
            mButtonGroup.HorizontalAlignment = HorizontalAlignment.Center;
            mButtonGroup.AddSegments(
                PlasticLocalization.GetString(PlasticLocalization.Name.DifferencesTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.PendingToIntegrate));
            // Set before the handler is attached, so this initial selection does not notify the
            // listener.
            mButtonGroup.SelectedSegment = DIFFERENCES_SEGMENT;

            mEventExceptionsCatcher.SetSelectedSegmentChangedEvent(
                mButtonGroup, ButtonGroup_SelectedSegmentChanged);

            Children.Add(mButtonGroup);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectedSegmentChangedEvent(
                mButtonGroup, ButtonGroup_SelectedSegmentChanged);
            mButtonGroup.Dispose();
        }

        /// <summary>
        /// Sender and arguments are not passed on; listeners learn the new mode from
        /// SelectedSegment.
        /// </summary>
        void ButtonGroup_SelectedSegmentChanged(object sender, EventArgs e)
        {
            mListener.SelectedSegmentChanged();
        }

        /// <summary>
        /// The same instance attaches the handler in the constructor and detaches it in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly ButtonGroup mButtonGroup;
        readonly IDiffModeListener mListener;
    }
}
