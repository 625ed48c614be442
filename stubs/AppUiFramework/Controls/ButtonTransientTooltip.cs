// Stands in for the UI framework's short-lived tooltip of a button: clicking the button shows it
// for a moment (to confirm the action) and it closes by itself.
using System;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Threading;

namespace AppUiFramework.Controls
{
    public class ButtonTransientTooltip : IDisposable
    {
        public TimeSpan TransientTime { get; set; } = TimeSpan.FromSeconds(1);

        public Popup Popup { get { return mPopup; } }

        public ButtonTransientTooltip(Button button)
        {
            mButton = button;

            mPopup = new Popup();
            mPopup.PlacementTarget = button;
            mPopup.IsLightDismissEnabled = true;

            mCloseTimer = new DispatcherTimer();
            mCloseTimer.Tick += CloseTimer_Tick;

            mButton.Click += Button_Click;
            ((ISetLogicalParent)mPopup).SetParent(button);
        }

        public void Dispose()
        {
            mCloseTimer.Stop();
            mCloseTimer.Tick -= CloseTimer_Tick;
            mButton.Click -= Button_Click;
            mPopup.IsOpen = false;
        }

        void Button_Click(object sender, RoutedEventArgs e)
        {
            mPopup.IsOpen = true;

            mCloseTimer.Stop();
            mCloseTimer.Interval = TransientTime;
            mCloseTimer.Start();
        }

        void CloseTimer_Tick(object sender, EventArgs e)
        {
            mCloseTimer.Stop();
            mPopup.IsOpen = false;
        }

        readonly Button mButton;
        readonly Popup mPopup;
        readonly DispatcherTimer mCloseTimer;
    }
}
