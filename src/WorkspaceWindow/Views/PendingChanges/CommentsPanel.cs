/*
 * A bordered comment editor that holds a multiline text box and a RecentCommentsPanel inside a
 * DockPanel. UpdateBrushes recomputes the border and background brushes from three flags. The
 * empty-comment error flag is set by SetEmptyErrorState and UnsetEmptyErrorState. The focus and
 * pointer-hover flags are set by the overridden focus and pointer handlers. The error methods also
 * swap the watermark text and the "redWatermark" style class. Dispose only forwards to the recent
 * comments panel.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Data;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    internal class CommentsPanel : Border
    {
        internal TextBox TextBox
        {
            get { return mTextBox; }
        }

        internal RecentCommentsPanel RecentCommentsPanel
        {
            get { return mRecentCommentsPanel; }
        }

        internal CommentsPanel(
            Guid wkId,
            RecentCommentsMenu.IRecentComments recentComments,
            string viewName)
        {
            BuildComponents(wkId, recentComments, viewName);
        }

        internal void UpdateCommentsHistoryVisibility()
        {
            mRecentCommentsPanel.UpdateVisibility();
        }

        /// <summary>
        /// bIsShelve chooses between the shelve and checkin empty-comment messages. Until
        /// UnsetEmptyErrorState is called, the error flag outranks focus and hover in
        /// UpdateBrushes.
        /// </summary>
        internal void SetEmptyErrorState(bool bIsShelve)
        {
            mTextBox.Watermark = PlasticLocalization.GetString(bIsShelve ?
                PlasticLocalization.Name.EmptyShelveComment : PlasticLocalization.Name.EmptyCheckinComment);

            mTextBox.Classes.Add("redWatermark");

            mbIsEmptyErrorMessage = true;
            UpdateBrushes();
        }

        internal void UnsetEmptyErrorState()
        {
            // Restores the same watermark the text box is created with in BuildComponents.
            mTextBox.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.CheckinCommentWatermark);

            mTextBox.Classes.Remove("redWatermark");

            mbIsEmptyErrorMessage = false;
            UpdateBrushes();
        }

        internal void Dispose()
        {
            mRecentCommentsPanel.Dispose();
        }

        protected override void OnPointerEntered(PointerEventArgs e)
        {
            base.OnPointerEntered(e);
            // Each handler updates its flag before calling UpdateBrushes, so the brushes reflect
            // the new state.
            mIsPointerHover = true;

            UpdateBrushes();
        }

        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);
            mIsPointerHover = false;

            UpdateBrushes();
        }

        protected override void OnGotFocus(GotFocusEventArgs e)
        {
            base.OnGotFocus(e);
            mIsFocused = true;
            UpdateBrushes();
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            mIsFocused = false;
            UpdateBrushes();
        }

        /// <summary>
        /// The order of precedence is error, then focused, then hovered, then normal. In the error
        /// branch only BorderBrush changes, so the backgrounds keep whatever the previous branch
        /// set. For example, focused followed by error gives the interrupt border over the focused
        /// background.
        /// </summary>
        void UpdateBrushes()
        {
            if (mbIsEmptyErrorMessage)
            {
                BorderBrush = ThemeBrushes.GetBrush(
                            ThemeBrushes.Name.CommentsBorderInterrupt);
            }
            else if (mIsFocused)
            {
                // The recent comments panel's background follows the outer background, so both
                // areas show the same focus state.
                mRecentCommentsPanel.Background = ThemeBrushes.GetBrush(
                        ThemeBrushes.Name.CommentsBackgroundFocused);

                Background = ThemeBrushes.GetBrush(
                        ThemeBrushes.Name.CommentsBackgroundFocused);

                BorderBrush =
                        ThemeBrushes.GetBrush(ThemeBrushes.Name.CommentsBorderFocused);
            }
            else
            {
                mRecentCommentsPanel.Background = ThemeBrushes.GetBrush(
                    ThemeBrushes.Name.CommentsBackgroundNotFocused);
                Background = ThemeBrushes.GetBrush(
                    ThemeBrushes.Name.CommentsBackgroundNotFocused);

                BorderBrush = mIsPointerHover ?
                    ThemeBrushes.GetBrush(ThemeBrushes.Name.CommentsBorderHover) :
                    ThemeBrushes.GetBrush(ThemeBrushes.Name.CommentsBorderNormal);
            }
        }

        /// <summary>
        /// The initial brushes match the branch of UpdateBrushes with no error, no focus and no
        /// hover.
        /// </summary>
        void BuildComponents(Guid wkId, RecentCommentsMenu.IRecentComments recentComments, string viewName)
        {
            Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.CommentsBackgroundNotFocused);
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.CommentsBadge);
            BorderThickness = new Thickness(1);
            BorderBrush =
                ThemeBrushes.GetBrush(ThemeBrushes.Name.CommentsBorderNormal);
            Padding = new Thickness(7, 5, 5, 3);

            mTextBox = TextBoxes.CreateTextBoxMultiline(PlasticLocalization.GetString(
                PlasticLocalization.Name.CheckinCommentWatermark));
            // The text box's own border and padding are zeroed so that the outer Border frames the
            // text, with its thickness of 1 and padding of 7,5,5,3. MinHeight 0 removes the text
            // box's minimum height.
            mTextBox.BorderThickness = new Thickness(0);
            mTextBox.Padding = new Thickness(0);
            mTextBox.MinHeight = 0;

            mRecentCommentsPanel = new RecentCommentsPanel(wkId, recentComments, viewName);

            DockPanel panel = new DockPanel();
            panel.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.RecentCommentsPanelBg);
            panel.AddChildren(
                null,
                null,
                mTextBox,
                null,
                mRecentCommentsPanel,
                DockPanelChildrenOrder.Default);

            Child = panel;
        }

        /// <summary>
        /// These two fields are assigned only in BuildComponents, which the constructor calls. They
        /// are therefore set before any other member runs.
        /// </summary>
        TextBox mTextBox;
        RecentCommentsPanel mRecentCommentsPanel;
        bool mIsFocused;
        bool mIsPointerHover;
        bool mbIsEmptyErrorMessage;
    }
}
