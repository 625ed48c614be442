// Stands in for the UI framework's drop-down button: a button that opens its flyout when
// clicked, with a hook for subclasses when the flyout closes.
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace AppUiFramework.Controls
{
    public class DropDownButton : Button
    {
        protected override Type StyleKeyOverride { get { return typeof(Button); } }

        protected virtual void OnFlyoutClosed()
        {
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);

            if (change.Property != FlyoutProperty)
                return;

            if (change.OldValue is FlyoutBase oldFlyout)
                oldFlyout.Closed -= Flyout_Closed;

            if (change.NewValue is FlyoutBase newFlyout)
                newFlyout.Closed += Flyout_Closed;
        }

        void Flyout_Closed(object sender, EventArgs e)
        {
            OnFlyoutClosed();
        }
    }
}
