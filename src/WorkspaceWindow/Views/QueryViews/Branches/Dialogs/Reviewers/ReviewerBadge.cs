/*
 * Draws a rounded pill for one reviewer (a user or a group), with an avatar, the reviewer's name
 * and a small delete button. The badge does not remove itself: a click on delete only runs the
 * callback passed in, so the caller decides what deleting means. Dispose detaches that click
 * handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

using AppUiFramework.Controls;
using AppUiFramework;
using Codice.CM.Common;


namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs.Reviewers;

internal class ReviewerBadge : Border
{
    /// <summary>
    /// The onDelete callback is stored and run on each delete click, with no guard against repeated
    /// clicks.
    /// </summary>
    internal ReviewerBadge(SEID reviewer, System.Action onDelete)
    {
        mOnDelete = onDelete;

        BuildComponents(
            reviewer,
            out mDeleteButton);
    }

    internal void Dispose()
    {
        mEventExceptionsCatcher.UnsetClickEvent(mDeleteButton, DeleteButton_Click);
    }

    void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        mOnDelete.Invoke();
    }

    void BuildComponents(
        SEID reviewer,
        out Button deleteButton)
    {
        Background = AppUiFramework.Theme.ThemeBrushes.GetBrush(
            AppUiFramework.Theme.ThemeBrushes.Name.Separator);
        BorderBrush = AppUiFramework.Theme.ThemeBrushes.GetBrush(
            AppUiFramework.Theme.ThemeBrushes.Name.NotificationInfoBorder);

        BorderThickness = new Thickness(1);
        // A radius of 100 is far larger than the badge's height, so both ends come out as full
        // half-circles.
        CornerRadius = new CornerRadius(100);
        Padding = new Thickness(6, 1);
        Margin = new Thickness(0, 2, 3, 2);

        AvatarImage avatar = new AvatarImage();
        avatar.Width = AVATAR_SIZE;
        avatar.Height = AVATAR_SIZE;
        // The reviewer's Data value serves both as the avatar's user name and as the visible
        // label, and IsGroup selects the group form of the avatar.
        avatar.UserName = reviewer.Data;
        avatar.IsGroup = reviewer.IsGroup;
        avatar.VerticalAlignment = VerticalAlignment.Center;

        TextBlock name = ControlBuilder.TextBlocks.CreateTextBlock(reviewer.Data);
        name.VerticalAlignment = VerticalAlignment.Center;
        name.Margin = new Thickness(6, 0, 4, 0);

        deleteButton = ControlBuilder.Buttons.CreateSmallFlatButton(
            PlasticImages.GetImage(PlasticImages.Name.CancelSearch),
            PlasticGui.PlasticLocalization.GetString(PlasticGui.PlasticLocalization.Name.DeleteButton));

        deleteButton.VerticalAlignment = VerticalAlignment.Center;
        // Zeroing the minimum size lets the button shrink to its icon plus 2 of padding, so it
        // fits the thin pill.
        deleteButton.MinHeight = 0;
        deleteButton.MinWidth = 0;
        deleteButton.Padding = new Thickness(2);

        mEventExceptionsCatcher.SetClickEvent(deleteButton, DeleteButton_Click);

        DockPanel badge = new DockPanel();

        badge.AddChildren(null, avatar, name, deleteButton);

        Child = badge;
    }

    /// <summary>
    /// Owned by the caller.
    /// </summary>
    readonly System.Action mOnDelete;
    readonly Button mDeleteButton;

    readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher =
        new AppUiFramework.Exceptions.EventExceptionsCatcher();

    const double AVATAR_SIZE = 18;
}
