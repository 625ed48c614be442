/*
 * A Border that shows text either as a clickable link or as plain selectable text. Enable and
 * Disable swap the Border's child between a link-styled Button that wraps the text block and the
 * bare text block. They also show or hide the context menu entries. The context menu is built only
 * when the label starts enabled. It offers copy text, copy link, an optional copy spec, and open,
 * which shares the link's click handler. A left click with no text selection raises the button's
 * Click. Dispose must be called explicitly to unhook the handlers.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;

using PlasticGui;

using AppUiFramework;
using AppUiFramework.Theme;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    internal class RepObjectLinkLabel : Border
    {
        internal SelectableTextBlock TextBlock { get => mTextBlock; }
        internal Button LinkButton { get => mLinkButton; }
        internal MenuItem CopyLinkMenuItem { get => mCopyLinkMenuItem; }
        internal MenuItem CopySpecMenuItem { get => mCopySpecMenuItem; }

        /// <summary>
        /// Stores the plain text as well, because the copy fallback uses mText rather than the
        /// block's contents.
        /// </summary>
        internal string Text
        {
            set
            {
                mText = value;
                mTextBlock.Text = value;
            }
        }

        internal bool IsClickable
        {
            // True while the link button, and not the bare text block, is the Border's child.
            get => this.Child == mLinkButton;
        }
        
        /// <summary>
        /// getObjectSpec may be null, and then no copy-spec entry is built. Both delegates are
        /// called only when their menu item is clicked.
        /// </summary>
        internal RepObjectLinkLabel(
            EventHandler<RoutedEventArgs> linkClickEventHandler,
            Func<string> getPlasticLink,
            Func<string> getObjectSpec,
            bool bEnabled = true)
        {
            mLinkClickEventHandler = linkClickEventHandler;
            mGetPlasticLink = getPlasticLink;
            mGetObjectSpec = getObjectSpec;

            // Assigned through out parameters because readonly fields can only be set in the
            // constructor.
            BuildComponents(
                linkClickEventHandler,
                bEnabled,
                out mCopyMenuItem,
                out mCopyLinkMenuItem,
                out mCopySpecMenuItem,
                out mSeparator,
                out mOpenMenuItem,
                out mTextBlock,
                out mLinkButton);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mLinkButton, mLinkClickEventHandler);

            mLinkButton.RemoveHandler(InputElement.PointerReleasedEvent, OnLinkLabelPointerReleased);

            mEventExceptionsCatcher.UnsetClickEvent(mCopyMenuItem, CopyMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCopyLinkMenuItem, CopyLinkMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCopySpecMenuItem, CopySpecMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(mOpenMenuItem, mLinkClickEventHandler);
        }

        /// <summary>
        /// Builds two runs: the prefix in gray followed by a space, then the text. mText keeps only
        /// the text. For prefix "Branch" and text "main", the label shows "Branch main" but the
        /// copy fallback yields "main".
        /// </summary>
        internal void SetTextWithPrefix(string prefix, string text)
        {
            mText = text;

            mTextBlock.Inlines.Clear();

            InlineCollection inlines = mTextBlock.Inlines;
            Run prefixRun = new Run(prefix + " ");
            prefixRun.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.GrayTextOrIconTint);
            inlines.Add(prefixRun);
            mTextBlock.Inlines.Add(new Run(text));
        }

        internal void Enable()
        {
            // Does nothing if the label is already clickable.
            if (this.Child == mLinkButton)
                return;

            mTextBlock.Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand);

            // The text block is detached from the Border before it becomes the button's content,
            // because an Avalonia control can have only one visual parent.
            this.Child = null;

            mLinkButton.Content = mTextBlock;

            this.Child = mLinkButton;

            // The menu items exist only if the label was built enabled. A label built disabled
            // becomes clickable here but gains no context menu.
            if (mCopyLinkMenuItem != null)
                mCopyLinkMenuItem.IsVisible = true;

            if (mCopySpecMenuItem != null)
                mCopySpecMenuItem.IsVisible = true;

            if (mSeparator != null)
                mSeparator.IsVisible = true;

            if (mOpenMenuItem != null)
                mOpenMenuItem.IsVisible = true;
        }

        internal void Disable()
        {
            if (this.Child == mTextBlock)
                return;

            // Restores the default cursor in place of the hand set for the link.
            mTextBlock.ClearValue(InputElement.CursorProperty);

            this.Child = null;

            // Detaches the text block from the button so it can be the Border's child again.
            mLinkButton.Content = null;

            this.Child = mTextBlock;

            if (mCopyLinkMenuItem != null)
                mCopyLinkMenuItem.IsVisible = false;

            if (mCopySpecMenuItem != null)
                mCopySpecMenuItem.IsVisible = false;

            if (mSeparator != null)
                mSeparator.IsVisible = false;

            if (mOpenMenuItem != null)
                mOpenMenuItem.IsVisible = false;
        }

        void CopyMenuItem_Click(object sender, RoutedEventArgs args)
        {
            // Copies the current selection when the text block allows it. Otherwise the whole
            // stored text is put on the clipboard.
            if (mTextBlock.CanCopy)
            {
                mTextBlock.Copy();
                return;
            }

            // The clipboard comes from the control's TopLevel. When the label is not attached, the
            // null checks make the copy do nothing. The async calls are not awaited.
            IClipboard clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            clipboard?.ClearAsync();
            clipboard?.SetTextAsync(mText);
        }

        void CopyLinkMenuItem_Click(object sender, RoutedEventArgs args)
        {
            IClipboard clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            clipboard?.ClearAsync();
            // The link is fetched only when the item is clicked.
            clipboard?.SetTextAsync(mGetPlasticLink());
        }

        void CopySpecMenuItem_Click(object sender, RoutedEventArgs args)
        {
            IClipboard clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            clipboard?.ClearAsync();
            clipboard?.SetTextAsync(mGetObjectSpec());
        }

        void BuildComponents(
            EventHandler<RoutedEventArgs> linkClickEventHandler,
            bool bEnabled,
            out MenuItem copyMenuItem,
            out MenuItem copyLinkMenuItem,
            out MenuItem copySpecMenuItem,
            out Separator separator,
            out MenuItem openMenuItem,
            out SelectableTextBlock textBlock,
            out Button linkButton)
        {
            // All menu outputs stay null unless the context menu is built below.
            copyMenuItem = null;
            copyLinkMenuItem = null;
            copySpecMenuItem = null;
            separator = null;
            openMenuItem = null;

            textBlock = ControlBuilder.TextBlocks.CreateSelectableTextBlockAutoTooltip();
            if (bEnabled)
            {
                textBlock.Cursor = new Avalonia.Input.Cursor(StandardCursorType.Hand);
                textBlock.ContextMenu = 
                    BuildContextMenu(linkClickEventHandler,
                        out copyMenuItem,
                        out copyLinkMenuItem,
                        out copySpecMenuItem,
                        out separator,
                        out openMenuItem);
            }

            // The button is always created, so a label built disabled can still be switched on by
            // Enable. It gets the text block only when it starts enabled.
            linkButton = new Button();
            linkButton.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            ControlBuilder.Buttons.SetLinkLabelStyle(linkButton);
            if (bEnabled)
                linkButton.Content = textBlock;

            // Registered for the bubbling PointerReleased on the button so a plain left click over
            // the selectable text can be turned into a Click.
            linkButton.AddHandler(
                InputElement.PointerReleasedEvent, 
                OnLinkLabelPointerReleased, 
                RoutingStrategies.Bubble, 
                handledEventsToo: true);
            mEventExceptionsCatcher.SetClickEvent(linkButton, linkClickEventHandler);

            // The starting child decides the initial value of IsClickable.
            Control result = bEnabled ? linkButton : textBlock;
            this.Child = result;
        }

        Avalonia.Controls.ContextMenu BuildContextMenu(
            EventHandler<RoutedEventArgs> linkClickEventHandler,
            out MenuItem copyMenuItem,
            out MenuItem copyLinkMenuItem,
            out MenuItem copySpecMenuItem,
            out Separator separator,
            out MenuItem openMenuItem)
        {
            Avalonia.Controls.ContextMenu result = new Avalonia.Controls.ContextMenu();
            result.Placement = PlacementMode.Bottom;

            var contextMenuItems = new List<Control>();

            copyMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.CopyMenuOption));
            mEventExceptionsCatcher.SetClickEvent(copyMenuItem, CopyMenuItem_Click);

            copyLinkMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.PlasticLink));
            mEventExceptionsCatcher.SetClickEvent(copyLinkMenuItem, CopyLinkMenuItem_Click);

            copySpecMenuItem = null;
            // The copy-spec entry exists only when a spec delegate was supplied.
            if (mGetObjectSpec != null)
            {
                copySpecMenuItem = MenuBuilder.BuildMenuItem(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ObjectSpecButton));

                mEventExceptionsCatcher.SetClickEvent(copySpecMenuItem, CopySpecMenuItem_Click);
            }

            separator = new Separator();

            openMenuItem = MenuBuilder.BuildMenuItem(
                PlasticLocalization.GetString(PlasticLocalization.Name.OpenMenuOption));
            mEventExceptionsCatcher.SetClickEvent(
                openMenuItem, linkClickEventHandler);

            // Menu order is copy, copy link, copy spec if present, separator, then open.
            contextMenuItems.Add(copyMenuItem);
            contextMenuItems.Add(copyLinkMenuItem);
            if (copySpecMenuItem != null)
                contextMenuItems.Add(copySpecMenuItem);
            contextMenuItems.Add(separator);
            contextMenuItems.Add(openMenuItem);

            result.ItemsSource = contextMenuItems;
            return result;
        }

        /// <summary>
        /// Raises Click only for an unhandled left-button release on an enabled button whose
        /// content is the text block.
        /// </summary>
        static void OnLinkLabelPointerReleased(object sender, PointerReleasedEventArgs e)
        {
            if (e.Handled)
                return;

            if (e.InitialPressMouseButton != MouseButton.Left)
                return;

            Button? btn = sender as Button;

            if (btn == null || !btn.IsEffectivelyEnabled)
                return;

            SelectableTextBlock tb = btn.Content as SelectableTextBlock;

            if (tb == null)
                return;

            // If selection made then don't treat this as a click
            if (tb.SelectionStart != tb.SelectionEnd)
                return;

            // A release outside the button's bounds does not count as a click.
            Point pt = e.GetPosition(btn);
            Rect r = new Rect(btn.Bounds.Size);
            if (!r.Contains(pt))
                return;

            // Marks the event handled so the same release does not raise a second click.
            btn.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            e.Handled = true;
        }

        /// <summary>
        /// Holds the text without any prefix. CopyMenuItem_Click uses it when there is no selection
        /// to copy.
        /// </summary>
        string mText;

        readonly MenuItem mCopyMenuItem;
        readonly MenuItem mCopyLinkMenuItem;
        readonly MenuItem mCopySpecMenuItem;
        readonly Separator mSeparator;
        readonly MenuItem mOpenMenuItem;

        readonly SelectableTextBlock mTextBlock;
        readonly Button mLinkButton;

        readonly EventHandler<RoutedEventArgs> mLinkClickEventHandler;
        readonly Func<string> mGetPlasticLink;
        readonly Func<string> mGetObjectSpec;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
