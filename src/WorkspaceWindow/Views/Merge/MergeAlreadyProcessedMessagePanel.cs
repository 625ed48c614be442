/*
 * Displays a single horizontal message saying the merge was already processed, made of two dimmed
 * text segments, each followed by a link. The first link switches the workspace window to pending
 * changes and disables the merge view through the IViewSwitcher given at construction. The second
 * link opens the preferences window. Click handlers are registered through an
 * EventExceptionsCatcher, and Dispose is a plain internal method that the owner must call to
 * unhook them.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using AppUiFramework;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    internal class MergeAlreadyProcessedMessagePanel : StackPanel
    {
        internal MergeAlreadyProcessedMessagePanel(IViewSwitcher switcher)
        {
            mSwitcher = switcher;

            BuildComponents();
        }

        /// <summary>
        /// Not IDisposable, so nothing calls this automatically; it removes exactly the two
        /// handlers added in BuildComponents.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenPendingChangesLink, CloseViewButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenPreferencesLink, PreferencesLink_Click);
        }

        /// <summary>
        /// Asks the switcher to show pending changes first and only then to disable the merge view.
        /// </summary>
        void CloseViewButton_Click(object sender, EventArgs e)
        {
            mSwitcher.ShowPendingChanges();

            mSwitcher.DisableMergeView();
        }

        void PreferencesLink_Click(object sender, EventArgs e)
        {
            WindowHandler.LaunchPreferencesWindow();
        }

        void BuildComponents()
        {
            mOpenPendingChangesLink = BuildMessageLink(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenPendingChanges));

            mEventExceptionsCatcher.SetClickEvent(
                mOpenPendingChangesLink, CloseViewButton_Click);

            mOpenPreferencesLink = BuildMessageLink(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenPreferences));

            mEventExceptionsCatcher.SetClickEvent(
                mOpenPreferencesLink, PreferencesLink_Click);

            // Children are added in reading order, so the message appears as: part 1, pending
            // changes link, part 2, preferences link.
            Orientation = Orientation.Horizontal;

            Children.Add(BuildMessageLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeAlreadyProcessedMessagePart1)));

            Children.Add(mOpenPendingChangesLink);

            Children.Add(BuildMessageLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeAlreadyProcessedMessagePart2)));

            Children.Add(mOpenPreferencesLink);
        }

        static Button BuildMessageLink(string message)
        {
            Button result = ControlBuilder.Buttons.CreateLinkLabel(message);
            result.Margin = new Thickness(5, 5, 0, 3);
            result.VerticalAlignment = VerticalAlignment.Center;

            return result;
        }

        /// <summary>
        /// Uses a selectable read-only text box rather than a plain label so the message can be
        /// selected. NoWrap keeps each segment on one line inside the horizontal stack.
        /// </summary>
        static TextBox BuildMessageLabel(string message)
        {
            TextBox result = ControlBuilder.TextBoxes.CreateSelectableMultilineLabel();
            result.VerticalAlignment = VerticalAlignment.Center;
            result.Margin = new Thickness(5, 5, 0, 5);
            result.TextWrapping = TextWrapping.NoWrap;
            result.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.DimmedText);
            result.Text = message;

            return result;
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        Button mOpenPendingChangesLink;
        Button mOpenPreferencesLink;

        readonly IViewSwitcher mSwitcher;
    }
}
