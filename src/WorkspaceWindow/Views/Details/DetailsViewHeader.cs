/*
 * Builds a docked header bar for a side view and forwards close-button clicks to the action it was
 * built with. The constructor wires the click through an EventExceptionsCatcher and Dispose
 * unhooks it, so Dispose should run when the header is dropped.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.Details
{
    /// <summary>
    /// Title bar of a side view: the title, optional controls of the view (and its help button)
    /// and a close button that runs the view's close action.
    /// </summary>
    internal class DetailsViewHeader : DockPanel, IDisposable
    {
        internal Button CloseButton { get { return mCloseButton; } }
        internal TextBlock TitleTextBlock { get { return mTitleTextBlock; } }

        internal static DetailsViewHeader CreateForSideView(
            string title,
            Action onCloseAction,
            Control extraControl,
            Control helpButton,
            bool showBottomSeparator)
        {
            return new DetailsViewHeader(
                title, onCloseAction, extraControl, helpButton, showBottomSeparator);
        }

        public void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mCloseButton, CloseButton_Click);
        }

        /// <summary>
        /// A null close action makes the button do nothing.
        /// </summary>
        void CloseButton_Click(object sender, EventArgs e)
        {
            if (mOnCloseAction != null)
                mOnCloseAction();
        }

        DetailsViewHeader(
            string title,
            Action onCloseAction,
            Control extraControl,
            Control helpButton,
            bool showBottomSeparator)
        {
            mOnCloseAction = onCloseAction;

            // No bottom margin, so the header sits flush on the content below it.
            Margin = new Thickness(5, 5, 5, 0);
            LastChildFill = true;

            mCloseButton = ControlBuilder.Buttons.CreateFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.ButtonClose));
            mEventExceptionsCatcher.SetClickEvent(mCloseButton, CloseButton_Click);

            mTitleTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(title);
            mTitleTextBlock.FontWeight = FontWeight.DemiBold;
            mTitleTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mTitleTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            // Docked first so that it spans the full width below everything added later.
            if (showBottomSeparator)
            {
                Control separator = ControlBuilder.Separators.CreateHorizontalSeparator();
                SetDock(separator, Dock.Bottom);
                Children.Add(separator);
            }

            // Right-docked children stack inward from the right edge in the order they are added:
            // the close button is outermost, then the help button, then the extra control to its
            // left.
            SetDock(mCloseButton, Dock.Right);
            Children.Add(mCloseButton);

            // Null controls are skipped, so either or both may be omitted.
            foreach (Control control in new[] { helpButton, extraControl })
            {
                if (control == null)
                    continue;

                SetDock(control, Dock.Right);
                Children.Add(control);
            }

            // Added last so that LastChildFill gives the title all the remaining width; a long
            // title is cut with an ellipsis.
            Children.Add(mTitleTextBlock);
        }

        readonly Button mCloseButton;
        readonly TextBlock mTitleTextBlock;
        readonly Action mOnCloseAction;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
