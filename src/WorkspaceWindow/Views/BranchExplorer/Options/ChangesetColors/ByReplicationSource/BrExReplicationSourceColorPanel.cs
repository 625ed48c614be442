/*
 * A single row in the replication-source color list. It shows a color strip button, a circle icon,
 * the source's display name and a scaled-down visibility toggle. The row takes its
 * BrExReplicationSourceColor from DataContext, which makes it reusable when the hosting list
 * recycles containers. Color picks and toggle clicks first write into the current source object,
 * then notify the listener. The listener is told whether a color change is a live preview or the
 * final value set when the picker popup closed. Dispose must be called to release the color button
 * and detach the toggle handler.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Markup.Xaml.Styling;

using Codice.Client.Common;

using AppUiFramework;
using AppUiFramework.Controls;
using static AppUiFramework.Controls.ColorPickerButton;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByReplicationSource
{
    internal class BrExReplicationSourceColorPanel : DockPanel, IColorChangedListener, IPopupClosedListener
    {
        /// <summary>
        /// The panel passes itself to the color picker button as both its color-changed and
        /// popup-closed listener.
        /// </summary>
        internal BrExReplicationSourceColorPanel(
            IListener listener)
        {
            mListener = listener;

            BuildComponents();
        }

        /// <summary>
        /// The toggle handler is only attached once data has been set, so detaching is skipped if
        /// SetData never ran.
        /// </summary>
        internal void Dispose()
        {
            mChangeColorButton.Dispose();

            if (!mAreEventsSet)
                return;

            mEventExceptionsCatcher.UnsetClickEvent(mToggleVisibilityButton, ToggleVisibilityButton_Click);
            mAreEventsSet = false;
        }

        /// <summary>
        /// Fired while the user is picking. The source is updated and reported with popupClosed
        /// false, so the listener can preview without committing.
        /// </summary>
        void IColorChangedListener.OnColorChanged(Color color)
        {
            mReplicationSource.Color = color;
            mListener.OnColorChanged(mReplicationSource, false);
        }

        /// <summary>
        /// Reads the button's final color rather than the last preview value, and reports it with
        /// popupClosed true.
        /// </summary>
        void IPopupClosedListener.OnPopupClosed()
        {
            mReplicationSource.Color = mChangeColorButton.Color;
            mListener.OnColorChanged(mReplicationSource, true);
        }

        /// <summary>
        /// DataContext changes whenever a recycled container is bound to another item. Values that
        /// are not a replication source, such as null during clearing, leave the row unchanged.
        /// </summary>
        protected override void OnDataContextChanged(
            System.EventArgs e)
        {
            base.OnDataContextChanged(e);

            if (!(DataContext is BrExReplicationSourceColor replicationSource))
                return;

            SetData(replicationSource);
        }

        /// <summary>
        /// mIsUpdating is set while the controls are refreshed, so setting IsChecked cannot be
        /// taken for a user click and written back to the model. The click handler is attached only
        /// on the first binding, so rebinding a recycled row never subscribes it twice.
        /// </summary>
        void SetData(
            BrExReplicationSourceColor replicationSource)
        {
            mIsUpdating = true;
            try
            {
                mReplicationSource = replicationSource;

                mReplicationSourceName.Text = replicationSource.RepSpec.ToDisplayString();
                mChangeColorButton.SetColor(replicationSource.Color);
                mToggleVisibilityButton.IsChecked = replicationSource.IsVisible;
            }
            finally
            {
                mIsUpdating = false;
            }

            if (mAreEventsSet)
                return;

            mEventExceptionsCatcher.SetClickEvent(mToggleVisibilityButton, ToggleVisibilityButton_Click);
            mAreEventsSet = true;
        }

        /// <summary>
        /// Ignores clicks raised during SetData. Otherwise it copies the new toggle state into the
        /// bound source before notifying the listener, so the listener sees the updated IsVisible.
        /// </summary>
        void ToggleVisibilityButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            if (mIsUpdating)
                return;

            mReplicationSource.IsVisible = mToggleVisibilityButton.IsChecked.Value;
            mListener.OnToggleVisibilityButtonClicked(mReplicationSource);
        }

        void BuildComponents()
        {
            mReplicationSourceName = ControlBuilder.TextBlocks.CreateTextBlock();
            mReplicationSourceName.TextTrimming = TextTrimming.CharacterEllipsis;
            mReplicationSourceName.VerticalAlignment = VerticalAlignment.Center;

            // Animations are disabled and the on/off captions are removed, and a 0.7 render scale
            // keeps the switch compact in the row.
            mToggleVisibilityButton = ControlBuilder.ToggleSwitches.CreateToggleSwitch();
            ControlBuilder.ToggleSwitches.AddDisableAnimationsClass(mToggleVisibilityButton);
            mToggleVisibilityButton.OnContent = null;
            mToggleVisibilityButton.OffContent = null;
            mToggleVisibilityButton.RenderTransform = new ScaleTransform(0.7, 0.7);
            mToggleVisibilityButton.Margin = ControlBuilder.Margin.DefaultRight;
            mToggleVisibilityButton.Cursor = Avalonia.Input.Cursors.Hand;

            mImage = new Image();
            mImage.Source = PlasticImages.GetImage(PlasticImages.Name.FilledCircle24);
            mImage.Margin = new Avalonia.Thickness(8, 6, 8, 6);
            mImage.Width = mImage.Height = 24;

            // The color button is reduced to a borderless 10-unit-wide strip stretched to the
            // row's height.
            mChangeColorButton = new ColorPickerButton(this, this);
            mChangeColorButton.CornerRadius = new Avalonia.CornerRadius(0);
            mChangeColorButton.BorderThickness = new Avalonia.Thickness(0);
            mChangeColorButton.VerticalAlignment = VerticalAlignment.Stretch;
            mChangeColorButton.Cursor = Avalonia.Input.Cursors.Hand;
            mChangeColorButton.Width = 10;

            this.AddChildren(
                new Avalonia.Controls.Control[] {
                    ControlBuilder.Separators.CreateHorizontalSeparator()},
                new Avalonia.Controls.Control[] {
                    mChangeColorButton,
                    mImage},
                mReplicationSourceName,
                new Avalonia.Controls.Control[] {
                    mToggleVisibilityButton});
        }

        Image mImage;
        TextBlock mReplicationSourceName;
        AppUiFramework.Controls.ColorPickerButton mChangeColorButton;
        ToggleSwitch mToggleVisibilityButton;

        /// <summary>
        /// True only while SetData is pushing model values into the controls.
        /// </summary>
        bool mIsUpdating = false;

        /// <summary>
        /// The source currently bound to this row. It is mutated directly by color and visibility
        /// changes.
        /// </summary>
        BrExReplicationSourceColor mReplicationSource;

        /// <summary>
        /// Records whether the toggle click handler is currently attached.
        /// </summary>
        bool mAreEventsSet;

        readonly IListener mListener;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();

        /// <summary>
        /// Receives user changes for the bound source after the row has already written them into
        /// it.
        /// </summary>
        internal interface IListener
        {
            void OnToggleVisibilityButtonClicked(BrExReplicationSourceColor replicationSource);
            void OnColorChanged(BrExReplicationSourceColor replicationSource, bool popupClosed);
        }
    }
}
