/*
 * Shows a bordered notice that reports an existing merge request and stays hidden until one of the
 * Show methods runs. Each Show method first calls ApplyStyle to pick the background, border, icon
 * and which view button is visible for one of three states, then fills the title and subtitle and
 * makes the panel visible. The active warning state shows a split button whose flyout holds the
 * close menu item. The inactive state shows a plain view button, and the closed-success state
 * shows no buttons. Clicks on either view button and on the close item go straight to the IActions
 * callbacks. Dispose detaches all three click handlers.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;


namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches.Dialogs;

internal class ExistingMergeRequestPanel : Border, IDisposable
{
    internal MenuItem CloseMenuItem { get => mCloseMenuItem; }

    internal ExistingMergeRequestPanel(IActions actions)
    {
        mActions = actions;

        // The controls are returned through out parameters so that the readonly fields can be
        // assigned inside the constructor.
        BuildComponents(out mPanelIcon, out mTitleTextBlock, out mSubtitleIcon, out mSubtitleTextBlock,
            out mViewSplitButton, out mViewPlainButton, out mCloseMenuItem);

        CornerRadius = AppUiFramework.Theme.ThemeCornerRadius.GetCornerRadius(AppUiFramework.Theme.ThemeCornerRadius.Name.Panel);
        BorderThickness = new Thickness(1.0);
        Padding = new Thickness(10.0, 10.0);
        Margin = new Thickness(0, 5, 0, 0);

        // The panel starts hidden; only the Show methods set IsVisible to true, and Hide clears it
        // again.
        IsVisible = false;
    }

    public void Dispose()
    {
        mEventExceptionsCatcher.UnsetClickEvent(mViewSplitButton, ViewButton_Clicked);
        mEventExceptionsCatcher.UnsetClickEvent(mViewPlainButton, ViewButton_Clicked);
        mEventExceptionsCatcher.UnsetClickEvent(mCloseMenuItem, CloseMenuItem_Clicked);
    }

    internal void Hide()
    {
        IsVisible = false;
    }

    internal void ShowActiveMergeRequestWarning(Codice.CM.Common.ReviewInfo mergeRequest)
    {
        // The style is applied before the content, and SetContent makes the panel visible only as
        // its last step.
        ApplyStyle(PanelState.ActiveWarning);

        SetContent(mergeRequest);
    }

    internal void ShowInactiveMergeRequestInfo(Codice.CM.Common.ReviewInfo mergeRequest)
    {
        ApplyStyle(PanelState.InactiveInfo);

        SetContent(mergeRequest);
    }

    /// <summary>
    /// Uses neither SetContent nor the merge request's own status: the title is the fixed "closed"
    /// text and the icon is always the Closed status icon, and only the title text comes from the
    /// argument.
    /// </summary>
    internal void ShowMergeRequestClosedSuccess(Codice.CM.Common.ReviewInfo closedMergeRequest)
    {
        ApplyStyle(PanelState.Success);

        mTitleTextBlock.Text = PlasticGui.PlasticLocalization.GetString(
            PlasticGui.PlasticLocalization.Name.MergeRequestClosedTitle);

        mSubtitleIcon.Source = PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.
            MergeRequestStatusVisuals.GetIcon(Codice.CM.Common.MergeRequestStatus.Closed);

        mSubtitleTextBlock.Text = closedMergeRequest.Title;

        IsVisible = true;
    }

    /// <summary>
    /// Shared by the active and inactive states: the title is the same "merge request exists" text
    /// in both, and the icon follows the merge request's current status.
    /// </summary>
    void SetContent(Codice.CM.Common.ReviewInfo mergeRequest)
    {
        mTitleTextBlock.Text = PlasticGui.PlasticLocalization.GetString(
            PlasticGui.PlasticLocalization.Name.ReviewerCreateMergeRequestExistsTitle);

        mSubtitleIcon.Source = PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.
            MergeRequestStatusVisuals.GetIcon(mergeRequest.MergeRequestStatus);

        mSubtitleTextBlock.Text = mergeRequest.Title;

        IsVisible = true;
    }

    /// <summary>
    /// Each state shows at most one view button: the split button (which can close) in the active
    /// state, the plain button in the inactive state, and neither after a successful close. There
    /// is no default branch, so any other value would leave the previous style in place.
    /// </summary>
    void ApplyStyle(PanelState state)
    {
        switch (state)
        {
            case PanelState.ActiveWarning:
                Background = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                    AppUiFramework.Theme.ThemeBrushes.Name.NotificationPanelBg);
                BorderBrush = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                    AppUiFramework.Theme.ThemeBrushes.Name.NotificationWarningBorder);

                mPanelIcon.Source = AppUiFramework.PlasticImages.GetImage(
                    AppUiFramework.PlasticImages.Name.Confirm, AppUiFramework.Theme.ThemeBrushes.Name.FlatButtonHoverFg);

                mViewSplitButton.IsVisible = true;
                mViewPlainButton.IsVisible = false;
                break;
            case PanelState.InactiveInfo:
                Background = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                    AppUiFramework.Theme.ThemeBrushes.Name.Separator);
                BorderBrush = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                    AppUiFramework.Theme.ThemeBrushes.Name.NotificationInfoBorder);

                mPanelIcon.Source = AppUiFramework.PlasticImages.GetImage(
                    AppUiFramework.PlasticImages.Name.ProcessInfo, AppUiFramework.Theme.ThemeBrushes.Name.DialogDisabledLabel);

                mViewSplitButton.IsVisible = false;
                mViewPlainButton.IsVisible = true;
                break;
            case PanelState.Success:
                Background = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                    AppUiFramework.Theme.ThemeBrushes.Name.DialogBg);
                BorderBrush = AppUiFramework.Theme.ThemeBrushes.GetBrush(
                    AppUiFramework.Theme.ThemeBrushes.Name.NotificationSuccessBorder);

                mPanelIcon.Source = AppUiFramework.PlasticImages.GetImage(
                    AppUiFramework.PlasticImages.Name.WizardSuccess, AppUiFramework.Theme.ThemeBrushes.Name.FlatButtonDownFg);

                mViewSplitButton.IsVisible = false;
                mViewPlainButton.IsVisible = false;
                break;
        }
    }

    /// <summary>
    /// The split button and the plain button share this handler, so both views behave the same.
    /// </summary>
    void ViewButton_Clicked(object sender, RoutedEventArgs e)
    {
        mActions.OnViewMergeRequestClicked();
    }

    void CloseMenuItem_Clicked(object sender, RoutedEventArgs e)
    {
        mActions.OnCloseMergeRequestClicked();
    }

    void BuildComponents(
        out Image panelIcon,
        out TextBlock titleTextBlock,
        out Image subtitleIcon,
        out TextBlock subtitleTextBlock,
        out SplitButton viewSplitButton,
        out Button viewPlainButton,
        out MenuItem closeMenuItem)
    {
        // The panel icon is created without a source; ApplyStyle sets it for each state.
        panelIcon = AppUiFramework.ControlBuilder.Images.CreateImage(null, ICON_SIZE);
        panelIcon.VerticalAlignment = VerticalAlignment.Center;
        panelIcon.Margin = new Thickness(0, 0, 10, 0);

        titleTextBlock = PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.
            MergeRequestStatusPanel.MergeRequestStatusSectionBuilder.CreateSectionTitleTextBlock(true);

        titleTextBlock.Margin = new Thickness(0);

        subtitleIcon = AppUiFramework.ControlBuilder.Images.CreateImage(null, ICON_SIZE);
        subtitleIcon.VerticalAlignment = VerticalAlignment.Center;

        subtitleTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlockAutoTooltip();
        subtitleTextBlock.Foreground = AppUiFramework.Theme.ThemeBrushes.GetBrush(
            AppUiFramework.Theme.ThemeBrushes.Name.TextBoxActiveFg);

        subtitleTextBlock.VerticalAlignment = VerticalAlignment.Center;
        // Long merge request titles are cut with an ellipsis instead of widening the panel.
        subtitleTextBlock.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
        subtitleTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

        DockPanel subtitleBar = new DockPanel
        {
            Margin = new Thickness(0, 5, 0, 0),
        };

        subtitleBar.AddChildren(null, subtitleIcon, subtitleTextBlock);

        StackPanel textArea = new StackPanel();
        textArea.Children.Add(titleTextBlock);
        textArea.Children.Add(subtitleBar);

        closeMenuItem = AppUiFramework.Menu.MenuBuilder.BuildMenuItem(
            PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.MergeRequestCloseButton));

        // The close item lives only in the split button's flyout, so closing is offered only while
        // the active warning style is applied.
        mEventExceptionsCatcher.SetClickEvent(closeMenuItem, CloseMenuItem_Clicked);

        viewSplitButton = AppUiFramework.ControlBuilder.Buttons.CreateSplitButton(
            PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.MergeRequestViewButton));

        viewSplitButton.Flyout = AppUiFramework.Menu.MenuBuilder.BuildMenuFlyout(closeMenuItem);
        viewSplitButton.VerticalAlignment = VerticalAlignment.Center;
        viewSplitButton.Margin = new Thickness(10, 0, 0, 0);

        // Clicking the main part of the split button views the merge request; the close action is
        // reached through its flyout.
        mEventExceptionsCatcher.SetClickEvent(viewSplitButton, ViewButton_Clicked);

        viewPlainButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
            PlasticGui.PlasticLocalization.GetString(
                PlasticGui.PlasticLocalization.Name.MergeRequestViewButton));
        viewPlainButton.VerticalAlignment = VerticalAlignment.Center;
        viewPlainButton.Margin = new Thickness(10, 0, 0, 0);
        // Hidden from the start so that, until ApplyStyle runs, only the split button shows.
        viewPlainButton.IsVisible = false;

        mEventExceptionsCatcher.SetClickEvent(viewPlainButton, ViewButton_Clicked);

        StackPanel buttonArea = new StackPanel
        {
            Orientation = Avalonia.Layout.Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        buttonArea.Children.Add(viewSplitButton);
        buttonArea.Children.Add(viewPlainButton);

        DockPanel topBar = new DockPanel();

        topBar.AddChildren(null, panelIcon, textArea, buttonArea);

        Child = topBar;
    }

    /// <summary>
    /// Every control field is assigned once, through BuildComponents in the constructor.
    /// </summary>
    readonly ExistingMergeRequestPanel.IActions mActions;
    readonly Image mPanelIcon;
    readonly TextBlock mTitleTextBlock;
    readonly Image mSubtitleIcon;
    readonly TextBlock mSubtitleTextBlock;
    readonly SplitButton mViewSplitButton;
    readonly Button mViewPlainButton;
    readonly MenuItem mCloseMenuItem;

    readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher =
        new AppUiFramework.Exceptions.EventExceptionsCatcher();

    /// <summary>
    /// Shared by the panel icon and the subtitle status icon.
    /// </summary>
    const double ICON_SIZE = 14;

    enum PanelState
    {
        ActiveWarning,
        InactiveInfo,
        Success
    };

    internal interface IActions
    {
        void OnViewMergeRequestClicked();
        void OnCloseMergeRequestClicked();
    }
}
