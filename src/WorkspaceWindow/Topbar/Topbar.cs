/*
 * Builds the window's top bar as a 40-unit-tall dock panel holding two separators and an inner
 * panel. The inner panel has home and back buttons, a slot for a workspace-specific bar and an
 * options menu button. The owner calls ShowForWorkspaceView or ShowForHomeView to switch which
 * navigation button and whether the slot are visible. The buttons call back into the
 * IHomeContainer passed at construction to show or hide the home panel. Dispose detaches the click
 * handlers registered during construction and disposes the options button.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Common;
using PlasticGui;
using static PlasticAvalonia.WorkspaceWindow.Topbar.OptionsContextMenuButton;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    internal class Topbar : DockPanel
    {
        /// <summary>
        /// These accessors return controls created in CreateContainerPanel, which the constructor
        /// runs, so they are set once construction finishes.
        /// </summary>
        internal OptionsContextMenuButton OptionsContextMenuButton { get { return mOptionsContextMenuButton; } }
        internal Button BackButton { get { return mBackButton; } }
        internal Button HomeButton { get { return mHomeButton; } }

        internal Control WorkspaceTopbar { get { return mWorkspaceTopbarContainer; } }

        /// <summary>
        /// The home container is stored before the controls are built; the click handlers wired
        /// during building read it only when a button is clicked.
        /// </summary>
        internal Topbar(
            PlasticFlavor plasticFlavor, 
            IWindowHandler windowHandler,
            IHomeContainer homeContainer)
        {
            mHomeContainer = homeContainer;

            BuildComponents(plasticFlavor, windowHandler);
        }

        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mOptionsContextMenuButton.SetWorkspace(wkInfo);
        }

        /// <summary>
        /// The slot holds at most one control: any previous workspace bar is removed before the new
        /// one is added, so calling this again replaces rather than stacks.
        /// </summary>
        internal void SetWorkspaceTopbar(Control workspaceTopbar)
        {
            mWorkspaceTopbarContainer.Children.Clear();
            mWorkspaceTopbarContainer.Children.Add(workspaceTopbar);
        }

        /// <summary>
        /// This and ShowForHomeView are mirror images: exactly one of the back and home buttons is
        /// visible, and the workspace bar slot is shown only in the workspace view.
        /// </summary>
        internal void ShowForWorkspaceView()
        {
            mBackButton.IsVisible = false;
            mHomeButton.IsVisible = true;
            mWorkspaceTopbarContainer.IsVisible = true;
        }

        internal void ShowForHomeView()
        {
            mBackButton.IsVisible = true;
            mHomeButton.IsVisible = false;
            mWorkspaceTopbarContainer.IsVisible = false;
        }

        /// <summary>
        /// Handlers are removed with the same button and method references passed to SetClickEvent
        /// in CreateContainerPanel.
        /// </summary>
        internal void Dispose()
        {
            mOptionsContextMenuButton.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(mHomeButton, HomeButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mBackButton, BackButton_Click);
        }

        void HomeButton_Click(object sender, RoutedEventArgs e)
        {
            mHomeContainer.ShowHomePanel();
        }

        void BackButton_Click(object sender, RoutedEventArgs e)
        {
            mHomeContainer.HideHomePanel();
        }

        void BuildComponents(PlasticFlavor plasticFlavor, IWindowHandler windowHandler)
        {
            Height = TOP_BAR_HEIGHT;
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.TopBarBackground);

            Panel topBarSeparator = ControlBuilder.Separators.CreateHorizontalSeparator();
            topBarSeparator.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.PrimaryColor600);

            Panel topBarBodySeparator = ControlBuilder.Separators.CreateHorizontalSeparator();
            topBarBodySeparator.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.PrimaryColor600);

            // The two separators are passed on either side of the container panel; the null
            // arguments leave those slots of AddChildren empty.
            this.AddChildren(topBarSeparator, null,
                CreateContainerPanel(plasticFlavor, windowHandler), null,
                topBarBodySeparator);
        }

        Panel CreateContainerPanel(PlasticFlavor plasticFlavor, IWindowHandler windowHandler)
        {
            DockPanel result = new DockPanel();
            result.Background = BACKGROUND_BRUSH;

            mHomeButton = CreateHomeButton();
            mEventExceptionsCatcher.SetClickEvent(mHomeButton, HomeButton_Click);

            mBackButton = CreateBackButton();
            mEventExceptionsCatcher.SetClickEvent(mBackButton, BackButton_Click);

            mOptionsContextMenuButton = new OptionsContextMenuButton(windowHandler, plasticFlavor);
            mWorkspaceTopbarContainer = new Panel();

            // Home and back buttons form one group and the options menu the other, with the
            // workspace bar slot between them; only one of the two navigation buttons shows at a
            // time.
            result.AddChildren(
                null, new Control[] { mHomeButton, mBackButton },
                mWorkspaceTopbarContainer,
                new Control[] { mOptionsContextMenuButton }, null);

            return result;
        }

        static Button CreateHomeButton()
        {
            Button result = ControlBuilder.SideBar.CreateSideBarButton();
            result.VerticalAlignment = VerticalAlignment.Stretch;
            result.BorderThickness = new Thickness(0, 0, 1, 0);
            result.CornerRadius = new CornerRadius(0);
            result.Padding = new Thickness(10, 0);

            result.Content = ControlBuilder.Buttons.CreateButtonImage(
                PlasticImages.GetImage(PlasticImages.Name.IconHomeActive, ThemeBrushes.Name.FillSecondaryColor),
                18);

            return result;
        }

        static Button CreateBackButton()
        {
            Button result = ControlBuilder.SideBar.CreateSideBarButton();
            // Starts hidden so the initial state matches the workspace view, where only the home
            // button shows.
            result.IsVisible = false;
            result.VerticalAlignment = VerticalAlignment.Stretch;
            result.BorderThickness = new Thickness(0, 0, 1, 0);
            result.CornerRadius = new CornerRadius(0);
            result.Margin = ControlBuilder.Margin.DefaultRight;
            result.Padding = new Thickness(10, 0);

            result.Content = ControlBuilder.Buttons.CreateButtonImage(
                PlasticImages.GetImage(PlasticImages.Name.IconWorkspace, ThemeBrushes.Name.FillSecondaryColor),
                18);

            return result;
        }

        internal interface IHomeContainer
        {
            void ShowHomePanel();
            void HideHomePanel();
            bool IsHomePanelVisible();
        }

        /// <summary>
        /// Static, so the brush is looked up once when the type is initialized rather than per
        /// instance.
        /// </summary>
        internal static IBrush BACKGROUND_BRUSH = ThemeBrushes.GetBrush(ThemeBrushes.Name.TopBarSelectedBackground);

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Assigned in CreateContainerPanel rather than in the constructor, which is why these
        /// fields are not readonly.
        /// </summary>
        Button mHomeButton;
        Button mBackButton;
        Panel mWorkspaceTopbarContainer;
        OptionsContextMenuButton mOptionsContextMenuButton;
        readonly IHomeContainer mHomeContainer;

        const int TOP_BAR_HEIGHT = 40;
    }
}
