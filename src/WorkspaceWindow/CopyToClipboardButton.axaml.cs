/*
 * Shows a small copy icon beside another control, and puts a stored string on the clipboard when
 * the icon is clicked. The icon is visible only while the pointer is over that other control. The
 * constructor hooks pointer enter and exit on the given control to toggle the icon's visibility.
 * BuildComponents creates the button, its click handler and a transient tooltip, and SetTextToCopy
 * can replace the text at any time before a click. Every handler goes through an
 * EventExceptionsCatcher, and Dispose detaches the same three handlers and disposes the tooltip.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

using PlasticGui;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow
{
    internal class CopyToClipboardButton : Panel
    {
        /// <summary>
        /// Null until SetTextToCopy is called; the click reads whatever value is current at click
        /// time, so callers can keep updating it.
        /// </summary>
        private string mTextToCopy;
        private readonly Button mCopyToClipboardButton;
        private readonly ButtonTransientTooltip mCopyToClipboardTooltip;
        private readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
        /// <summary>
        /// Kept so Dispose can unregister the pointer handlers from the same control they were
        /// added to; it is a different element from this panel.
        /// </summary>
        private readonly InputElement mPointerEnteredControl;

        internal CopyToClipboardButton(InputElement pointerEnteredControl)
        {
            mPointerEnteredControl = pointerEnteredControl;
            // The two readonly fields are assigned through out parameters, which C# allows only
            // from the constructor. The field initializer for mEventExceptionsCatcher has already
            // run, so BuildComponents can register the click handler.
            BuildComponents(out mCopyToClipboardButton, out mCopyToClipboardTooltip);

            mEventExceptionsCatcher.SetPointerEnteredEvent(
                pointerEnteredControl, OnPointerEntered);
            mEventExceptionsCatcher.SetPointerExitedEvent(
                pointerEnteredControl, OnPointerExited);
        }

        /// <summary>
        /// Detaches the click handler and both pointer handlers registered earlier, then disposes
        /// the tooltip.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyToClipboardButton, CopyToClipboardButton_Click);
            mEventExceptionsCatcher.UnsetPointerEnteredEvent(
                mPointerEnteredControl, OnPointerEntered);
            mEventExceptionsCatcher.UnsetPointerExitedEvent(
                mPointerEnteredControl, OnPointerExited);
            mCopyToClipboardTooltip.Dispose();
        }

        internal void SetTextToCopy(string text)
        {
            mTextToCopy = text;
        }

        private void CopyToClipboardButton_Click(object? sender, RoutedEventArgs e)
        {
            // If the panel is not attached to a top-level window, or that window has no clipboard,
            // the null-conditional chain skips the copy without error. The returned task is not
            // awaited, so the handler returns at once.
            TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(mTextToCopy);
        }

        private void OnPointerEntered(object sender, PointerEventArgs e)
        {
            // Visibility follows the pointer over mPointerEnteredControl, not over this button, so
            // hovering anywhere on that control shows the icon.
            mCopyToClipboardButton.IsVisible = true;
        }

        private void OnPointerExited(object sender, PointerEventArgs e)
        {
            mCopyToClipboardButton.IsVisible = false;
        }

        private void BuildComponents(
            out Button copyToClipboardButton,
            out ButtonTransientTooltip copyToClipboardTooltip)
        {
            Margin = new Avalonia.Thickness(3, 0, 0, 0);

            // The fixed width stays reserved while the button is hidden, so neighbouring content
            // does not move when the icon appears.
            Width = 15;
            copyToClipboardButton = Buttons.CreateSmallLinkButton(
                PlasticImages.GetImage(
                    PlasticImages.Name.BtnCopyToClipboard,
                    ThemeBrushes.Name.OuterGlowLighter));
            // MinHeight 0 and zero padding keep the link button from growing beyond its icon.
            copyToClipboardButton.MinHeight = 0;
            copyToClipboardButton.Margin = new Avalonia.Thickness(0, 2, 0, 0);
            copyToClipboardButton.Padding = new Avalonia.Thickness(0);
            copyToClipboardButton.Cursor = Cursors.Hand;
            // Hidden until the first pointer-enter on the watched control.
            copyToClipboardButton.IsVisible = false;

            copyToClipboardTooltip = BuildCopyToClipboardTooltip(copyToClipboardButton);

            mEventExceptionsCatcher.SetClickEvent(
                copyToClipboardButton,
                CopyToClipboardButton_Click);

            Children.Add(copyToClipboardButton);
        }

        private static ButtonTransientTooltip BuildCopyToClipboardTooltip(Button copyToClipboardButton)
        {
            ButtonTransientTooltip result =
                new ButtonTransientTooltip(copyToClipboardButton);

            // Two-second transient time. The popup sits to the right of the button, shifted 5
            // units right and 5 units up by the offsets.
            result.TransientTime = System.TimeSpan.FromSeconds(2);
            result.Popup.Placement = Avalonia.Controls.PlacementMode.Right;
            result.Popup.HorizontalOffset = 5;
            result.Popup.VerticalOffset = -5;

            Avalonia.Controls.Primitives.Popup popup = result.Popup;
            // Sets the popup's content to a bordered, themed box holding an icon and the localized
            // copy-to-clipboard label.
            popup.Child = new Border()
            {
                Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.OuterGlow),
                BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.DialogShadow),
                BorderThickness = new Avalonia.Thickness(1),
                CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.None),
                Padding = ThemePaddings.GetPadding(ThemePaddings.Name.Halved),
                Child = BuildPopupContent()
            };
            return result;
        }

        private static Panel BuildPopupContent()
        {
            // The icon (size 8) and the label sit side by side with 5 units between them.
            StackPanel result = new StackPanel();
            result.Orientation = Avalonia.Layout.Orientation.Horizontal;
            result.Spacing = 5;

            Image copyIcon = Images.CreateImage(
                PlasticImages.GetImage(
                    PlasticImages.Name.IcoTooltipCopy,
                    ThemeBrushes.Name.Primary),
                8);
            TextBlock text = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CopyToClipboard));

            result.Children.Add(copyIcon);
            result.Children.Add(text);

            return result;
        }
    }
}
