/*
 * A drop-down button that shows the current workspace's name and a shortened path, and opens a
 * menu of recent workspaces built by SwitchWorkspaceButtonMenu. The constructor builds both text
 * blocks and the menu and registers for theme changes, so Dispose must be called to drop that
 * registration and detach the menu's click handlers. SetLoadingForWorkspace disables the button
 * while a workspace loads, and SetData enables it again with the final name and path. Each click
 * rebuilds the context menu before the base class handles the click.
 */
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Theme;
using DropDownButton = AppUiFramework.Controls.DropDownButton;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using PlasticGui;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    internal class SwitchWorkspaceButton : DropDownButton, AppTheme.IChangeListener
    {
        internal SwitchWorkspaceButton(IOpenWorkspace openWorkspace)
        {
            BuildComponents(openWorkspace);
            // Paired with RemoveChangeListener in Dispose; without that call the listener stays
            // registered.
            AppTheme.AddChangeListener(this);
        }

        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mContextMenu.SetWorkspace(wkInfo);
        }

        /// <summary>
        /// Temporary workspaces pass a null path, so the path line shows the localized
        /// CloudNoneServerInfo text. The button stays disabled until SetData runs.
        /// </summary>
        internal void SetLoadingForWorkspace(WorkspaceInfo wkInfo)
        {
            mWorkspaceNameTextBlock.Text = wkInfo.Name;
            mWorkspacePathTextBlock.Text = GetShortenWorkspacePath(
                    wkInfo.IsTemporary ? null : wkInfo.ClientPath);
            IsEnabled = false;
        }

        internal void SetData(string workspaceName, string workspacePath)
        {
            IsEnabled = true;
            mWorkspaceNameTextBlock.Text = workspaceName;
            mWorkspacePathTextBlock.Text = GetShortenWorkspacePath(workspacePath);
            // The tooltip carries the full path because the visible text holds only the shortened
            // form.
            ToolTip.SetTip(mWorkspacePathTextBlock, workspacePath);
        }

        internal void ReloadRecentWorkspaces()
        {
            mContextMenu.ReloadRecentWorkspaces();
        }

        internal void Dispose()
        {
            AppTheme.RemoveChangeListener(this);
            mContextMenu.Dispose();
        }

        /// <summary>
        /// Redraws the arrow so it picks up the new theme's colors. The null check covers theme
        /// changes that arrive before OnApplyTemplate has created the arrow.
        /// </summary>
        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            mRightArrowShapeContentControl?.InvalidateVisual();
        }

        protected override void OnClick()
        {
            // The menu is rebuilt on every click so it reflects the latest recent list and current
            // workspace. GetMenu returns null until the first background load finishes, and
            // ContextMenu is then cleared.
            ContextMenu = mContextMenu.GetMenu();
            if (ContextMenu != null)
                ContextMenu.PlacementTarget = this;
            
            base.OnClick();
        }

        protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
        {
            base.OnApplyTemplate(e);

            // The control template must contain a Panel named PART_RightArrowShape; the arrow is
            // added to it here.
            var panel = e.NameScope.Get<Panel>("PART_RightArrowShape");

            mRightArrowShapeContentControl = new RightArrowShapeContentControl();
            panel.Children.Add(mRightArrowShapeContentControl);            
        }

        private static string GetShortenWorkspacePath(string workspacePath)
        {
            // Null or empty paths map to the localized CloudNoneServerInfo text instead of a
            // shortened path.
            if (string.IsNullOrEmpty(workspacePath))
                return PlasticLocalization.GetString(PlasticLocalization.Name.CloudNoneServerInfo);

            return GetShorten.WorkspacePath(workspacePath);
        }

        void BuildComponents(IOpenWorkspace openWorkspace)
        {
            Classes.Add("switchWorkspace");
            Classes.Add("dropDown");

            // This pseudo-class is applied while the menu is open.
            PseudoClassToSetWhenMenuIsOpened = ":checked";

            StackPanel panel = new StackPanel();
            panel.Margin = new Thickness(5, 0, 0, 0);
            panel.Orientation = Orientation.Vertical;
            panel.VerticalAlignment = VerticalAlignment.Center;

            mWorkspaceNameTextBlock = TextBlocks.CreateTextBlock();
            mWorkspaceNameTextBlock.FontWeight = FontWeight.SemiBold;
            mWorkspaceNameTextBlock.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.BaseToolTipBackgroundBrush);

            mWorkspacePathTextBlock = TextBlocks.CreateTextBlock();
            mWorkspacePathTextBlock.Margin = new Thickness(0, 3, 0, 0);
            TextBlocks.AddDescriptionClass(mWorkspacePathTextBlock);
            mWorkspacePathTextBlock.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.BaseToolTipBackgroundBrushForDescription);

            panel.Children.Add(mWorkspaceNameTextBlock);
            panel.Children.Add(mWorkspacePathTextBlock);

            Content = panel;

            mContextMenu = new SwitchWorkspaceButtonMenu(openWorkspace);
            // Both lines show the same placeholder until SetLoadingForWorkspace or SetData
            // replaces them.
            mWorkspaceNameTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.NoWorkspaceFoundForCurrentDir);
            mWorkspacePathTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.NoWorkspaceFoundForCurrentDir);
        }

        TextBlock mWorkspaceNameTextBlock;
        TextBlock mWorkspacePathTextBlock;
        RightArrowShapeContentControl mRightArrowShapeContentControl;
        SwitchWorkspaceButtonMenu mContextMenu;
    }
}
