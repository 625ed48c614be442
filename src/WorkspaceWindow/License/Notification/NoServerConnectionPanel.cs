/*
 * Builds the offline notice for the workspace window: one localized text block in the
 * accent-button foreground color, placed in a vertically centered wrap panel.
 */
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;
using PlasticGui;
using static PlasticAvalonia.WorkspaceWindow.WorkspaceLicenseNotification;

namespace PlasticAvalonia.WorkspaceWindow.License.Notification
{
    internal class NoServerConnectionPanel : WrapPanel
    {
        public NoServerConnectionPanel(
            INotificationControl notificationControl)
        {
            BuildComponents(notificationControl);
        }

        void BuildComponents(INotificationControl notificationControl)
        {
            TextBlock linkLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.OfflineMessageNotification));

            linkLabel.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.AccentButtonForeground);

            Children.Add(linkLabel);
            VerticalAlignment = VerticalAlignment.Center;

            // Building the panel also sets the shared notification control to Info level, so
            // creating this notice changes the level as a side effect.
            notificationControl.UpdateNotificationLevel(
                NotificationLevel.Info);
        }
    }
}
