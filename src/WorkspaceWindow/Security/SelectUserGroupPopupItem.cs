/*
 * One row in a popup list of users and groups, made of a checkbox, an avatar and the member name,
 * with the parts that match the filter text highlighted. Selection state lives outside the row in
 * IItemActions. The row only mirrors it in the checkbox and reports each toggle through
 * ToggleUser, whether the toggle comes from the checkbox, a tap elsewhere on the row, or Enter or
 * Space. Redraw reads the selection and the filter text again each time, so the owner can call it
 * after either changes. A new SecurityMember set as DataContext also triggers a redraw, which lets
 * the row be reused for another member.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using static AppUiFramework.TextMatches;
using AppUiFramework.Theme;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class SelectUserGroupPopupItem : Border
    {
        internal SelectUserGroupPopupItem(
            SecurityMember user,
            Func<string> fetchFilterText,
            IItemActions actions)
        {
            mUser = user;
            mFetchFilterText = fetchFilterText;
            mActions = actions;

            BuildComponents(
                out mAvatar,
                out mCheckBox,
                out mTextBlock,
                out mTooltipTextBlock);

            // The tap handler covers the whole row, so clicking anywhere on it toggles the member.
            mEventExceptionsCatcher.SetTappedEvent(
                this, Item_Tapped);
            Redraw();
        }

        /// <summary>
        /// This is not IDisposable, so the owner must call it to unhook the checkbox click and tap
        /// handlers.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mCheckBox, CheckBox_Click);
            mEventExceptionsCatcher.UnsetTappedEvent(
                this, Item_Tapped);
        }

        internal void SetFocus()
        {
            Focus(NavigationMethod.Unspecified, KeyModifiers.None);
        }

        internal void Redraw()
        {
            mCheckBox.IsChecked = mActions.IsUserSelected(mUser);

            mAvatar.UserName = mUser.Name;
            mAvatar.IsGroup = mUser.IsGroup;

            // Clears earlier runs so the highlights from a previous filter do not pile up.
            mTextBlock.Inlines?.Clear();

            // Each piece returned for the name and filter text becomes one Run. Matching pieces
            // are drawn semibold in the highlight brush, the rest in the regular text brush.
            foreach (TextMatch textMatch in 
                     Get(mUser.Name, mFetchFilterText()))
            {
                IBrush foreground = textMatch.Matches ?
                    ThemeBrushes.GetBrush(ThemeBrushes.Name.HighlightText) :
                    ThemeBrushes.GetBrush(ThemeBrushes.Name.Text);

                FontWeight fontWeight = textMatch.Matches ?
                    FontWeight.SemiBold : FontWeight.Regular;

                InlineCollection inlines = mTextBlock.Inlines;

                // If there is no inline collection, every piece is skipped and the visible text
                // stays empty.
                if (inlines == null)
                    continue;

                inlines.Add(new Run(textMatch.Text)
                {
                    Foreground = foreground,
                    FontWeight = fontWeight,
                });
            }

            // let's add the group/user name in case the text is trimmed
            // render in any case. The overflow may render a partial text
            mTooltipTextBlock.Text = mUser.Name;
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            // A DataContext that is null or of any other type leaves the current member and
            // drawing unchanged.
            if (DataContext is not SecurityMember user)
                return;

            mUser = user;

            Redraw();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // The checkbox cannot take focus, so the row handles Enter and Space itself. If
            // IsChecked was null, negating it keeps it null, and ToggleUser receives false.
            if (e.Key == Key.Enter || e.Key == Key.Space)
            {
                mCheckBox.IsChecked = !mCheckBox.IsChecked;

                mActions.ToggleUser(
                    mUser,
                    mCheckBox.IsChecked == true);

                e.Handled = true;
                return;
            }

            // Only Up and Down continue. The key is marked handled only when the owner actually
            // moves focus, so otherwise it keeps bubbling.
            if (e.Key != Key.Down && e.Key != Key.Up)
                return;

            NavigationDirection direction =
                e.Key == Key.Up ?
                    NavigationDirection.Up :
                    NavigationDirection.Down;

            if (mActions.MoveFocus(mUser, direction))
                e.Handled = true;
        }

        void CheckBox_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The checkbox has already flipped its own state when Click fires, so this only
            // reports the new value.
            mActions.ToggleUser(
                mUser,
                mCheckBox.IsChecked == true);
        }

        void Item_Tapped(object sender, TappedEventArgs e)
        {
            // Taps on the checkbox or inside it are left to CheckBox_Click, so a single click does
            // not toggle the member twice.
            if (e.Source is Visual clickedVisual &&
                (clickedVisual == mCheckBox ||
                 mCheckBox.IsVisualAncestorOf(clickedVisual)))
                return;

            mCheckBox.IsChecked = !mCheckBox.IsChecked;

            mActions.ToggleUser(
                mUser,
                mCheckBox.IsChecked == true);
        }

        void BuildComponents(
            out AvatarImage avatar,
            out CheckBox checkBox,
            out TextBlock textBlock,
            out TextBlock tooltipTextBlock)
        {
            Background = Brushes.Transparent;
            VerticalAlignment = VerticalAlignment.Stretch;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            Padding = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal * 2;

            // The row takes keyboard focus instead of the checkbox, so OnKeyDown receives the
            // navigation and toggle keys.
            Focusable = true;

            avatar = new AvatarImage
            {
                Width = AVATAR_SIZE,
                Height = AVATAR_SIZE,
                VerticalAlignment = VerticalAlignment.Center,
            };

            checkBox = Checkboxes.CreateCheckBox();
            checkBox.MinHeight = 28;
            checkBox.Focusable = false;

            mEventExceptionsCatcher.SetClickEvent(checkBox, CheckBox_Click);

            textBlock = TextBlocks.CreateTextBlock();
            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal;

            tooltipTextBlock = TextBlocks.CreateTextBlock();
            // The text trims with an ellipsis, so the tooltip holds the full name that Redraw
            // writes.
            ToolTip.SetTip(textBlock, tooltipTextBlock);

            DockPanel dockPanel = new();

            dockPanel.AddChildren(
                null,
                new Control[] { checkBox, avatar },
                textBlock,
                null,
                null
            );

            Child = dockPanel;
        }

        /// <summary>
        /// Implemented by the list that owns the rows. MoveFocus returns whether focus actually
        /// moved, which decides whether the arrow key is handled.
        /// </summary>
        internal interface IItemActions
        {
            void ToggleUser(SecurityMember user, bool isSelected);
            bool IsUserSelected(SecurityMember user);
            bool MoveFocus(SecurityMember user, NavigationDirection direction);
        }

        /// <summary>
        /// Not readonly, because OnDataContextChanged replaces it when the row is reused.
        /// </summary>
        SecurityMember mUser;

        readonly AvatarImage mAvatar;
        readonly CheckBox mCheckBox;
        readonly TextBlock mTextBlock;
        readonly TextBlock mTooltipTextBlock;
        readonly Func<string> mFetchFilterText;
        readonly IItemActions mActions;
        const double AVATAR_SIZE = 22;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new();
    }
}
