/*
 * Shows a modal dialog of branch explorer settings. A vertical side bar lists three tab items,
 * each holding its settings panel in its Tag, and a content panel beside it shows one of those
 * panels at a time. ShowAsync builds the window, waits for the dialog to close and sends any
 * exception to the shared handler. The constructor sizes the window, builds the panels and layout,
 * then shows the display options panel. Picking a tab swaps the shown panel and the window title,
 * and closing the window unhooks the tab handler and disposes the three panels.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using AppUiFramework;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Configuration;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.Client.Common.Threading;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ConditionalFormat;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.DisplayOptions;
using System.Linq;
using System.Collections.Generic;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options
{
    internal class BranchExplorerOptionsWindow : PlasticDialog, System.IDisposable
    {
        internal DisplayOptionsPanel DisplayOptionsPanel { get { return mDisplayOptionsPanel; } }

        /// <summary>
        /// Being async void, it lets no exception reach the caller, so the catch below routes every
        /// failure, from building the window or from the dialog itself, to ExceptionsHandler.
        /// </summary>
        internal static async void ShowAsync(
            BranchExplorerViewer brExViewer,
            IRefreshableView brExView,
            GuiHelpEvents guiHelpEvents,
            WorkspaceUIConfiguration config,
            Window parent)
        {
            try
            {
                using (BranchExplorerOptionsWindow optionsWindow = new BranchExplorerOptionsWindow(
                    brExViewer, brExView, guiHelpEvents, config))
                {
                    // The await ends only when the dialog closes, so the using block holds the
                    // window for the dialog's whole lifetime, while the caller regains control at
                    // this first await.
                    await optionsWindow.ShowDialog(parent);
                }
            }
            catch (System.Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Implemented explicitly, so it is reachable only through an IDisposable reference, as in
        /// the cast in OnClosed and the using block in ShowAsync.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mTabStrip,
                TabStrip_SelectionChanged);

            mDisplayOptionsPanel.Dispose();
            mFiltersAndConditionalFormatPanel.Dispose();
            mChangesetColorsPanel.Dispose();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // The base close logic runs first, then the selection handler is unhooked and the
            // panels are disposed.
            base.OnClosed(e);

            ((System.IDisposable)this).Dispose();
        }

        /// <summary>
        /// Uses the first TabStripItem among the newly added items. When the selection is cleared,
        /// or the item's Tag is not a Panel, the shown content and title stay as they were.
        /// </summary>
        void TabStrip_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabStripItem newSelectedItem = e.AddedItems.OfType<TabStripItem>().FirstOrDefault();
            if (newSelectedItem == null)
                return;

            Panel content = newSelectedItem.Tag as Panel;
            if (content == null)
                return;

            SetActiveView(content);
        }

        /// <summary>
        /// Private, so ShowAsync is the only way to create the window. SetActiveView must run after
        /// BuildComponents, because it needs mContentsPanel and compares against the panel fields
        /// that BuildComponents fills through its out parameters.
        /// </summary>
        BranchExplorerOptionsWindow(
            BranchExplorerViewer brExViewer,
            IRefreshableView brExView,
            GuiHelpEvents guiHelpEvents,
            WorkspaceUIConfiguration config)
        {
            InitializeWindow();

            BuildComponents(
                brExViewer,
                brExView,
                guiHelpEvents,
                config,
                out mDisplayOptionsPanel,
                out mFiltersAndConditionalFormatPanel,
                out mChangesetColorsPanel,
                out mContentsPanel,
                out mTabStrip);

            SetActiveView(mDisplayOptionsPanel);
        }

        /// <summary>
        /// As a field initializer it exists before the constructor body runs, so BuildComponents
        /// can register the tab handler with it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        void InitializeWindow()
        {
            Height = HEIGHT;
            Width = WIDTH;
            // Manual sizing keeps the window at the fixed WIDTH by HEIGHT instead of growing to
            // fit the largest panel.
            SizeToContent = SizeToContent.Manual;
            this.CanResize = false;
            Padding = new Avalonia.Thickness(0);
        }

        /// <summary>
        /// The content panel holds exactly one child at a time. A panel that is none of the three
        /// is still shown, but the title keeps its previous value.
        /// </summary>
        void SetActiveView(Panel view)
        {
            mContentsPanel.Children.Clear();
            mContentsPanel.Children.Add(view);

            if (view == mDisplayOptionsPanel)
                Title = PlasticLocalization.GetString(PlasticLocalization.Name.DisplayOptionsTitle);
            else if (view == mFiltersAndConditionalFormatPanel)
                Title = PlasticLocalization.GetString(PlasticLocalization.Name.FiltersTitle);
            else if (view == mChangesetColorsPanel)
                Title = PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColorsLabel);
        }

        void BuildComponents(
            BranchExplorerViewer brExViewer,
            IRefreshableView brExView,
            GuiHelpEvents guiHelpEvents,
            WorkspaceUIConfiguration config,
            out DisplayOptionsPanel displayOptionsPanel,
            out FiltersAndConditionalFormatPanel filtersAndConditionalFormatPanel,
            out ChangesetColorsPanel changesetColorsPanel,
            out Panel contentPanel,
            out TabStrip tabStrip)
        {
            // The repository spec comes from the viewer's workspace info and is used only by the
            // changeset colors panel.
            Codice.CM.Common.RepositorySpec repSpec = PlasticGui.Plastic.API.GetRepositorySpec(
                brExViewer.GetWorkspaceInfo());

            displayOptionsPanel = new DisplayOptionsPanel(brExViewer, config);
            filtersAndConditionalFormatPanel = new FiltersAndConditionalFormatPanel(
                brExViewer, brExView, guiHelpEvents, config);
            changesetColorsPanel = new ChangesetColorsPanel(repSpec, this, brExViewer, config);

            contentPanel = new Panel() { Margin = new Thickness(20) };

            TabStripItem[] itemsTabStrip = new List<TabStripItem>
            {
                CreateTabStripItemContent(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DisplayOptionsTitle),
                    displayOptionsPanel),
                CreateTabStripItemContent(
                    PlasticLocalization.GetString(PlasticLocalization.Name.FiltersTitle),
                    filtersAndConditionalFormatPanel),
                CreateTabStripItemContent(
                    PlasticLocalization.GetString(PlasticLocalization.Name.ChangesetColorsLabel),
                    changesetColorsPanel)
            }.ToArray();

            tabStrip = CreateTabStrip(itemsTabStrip);
            // The first item is selected before the handler is hooked, so this selection does not
            // call SetActiveView; the constructor does that itself.
            tabStrip.SelectedItem = itemsTabStrip[DISPLAY_OPTIONS_INDEX];

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                tabStrip,
                TabStrip_SelectionChanged);

            Panel horizontalSeparator = Separators.CreateHorizontalSeparator();
            Panel verticalSeparator = Separators.CreateVerticalSeparator();

            DockPanel mainDockPanel = new DockPanel();
            mainDockPanel.AddChildren(
                new Control[] {
                    horizontalSeparator },
                new Control[] {
                    tabStrip, verticalSeparator },
                    contentPanel);

            Content = mainDockPanel;
        }

        static TabStrip CreateTabStrip(params TabStripItem[] items)
        {
            TabStrip tabStrip = SideBar.CreateSideBar();

            // A vertical WrapPanel stacks the tab items top to bottom and starts a new column only
            // if they run out of height.
            tabStrip.ItemsPanel = new Avalonia.Controls.Templates.FuncTemplate<Panel>(() =>
            {
                WrapPanel wrapPanel = new WrapPanel();
                wrapPanel.Orientation = Orientation.Vertical;
                return wrapPanel;
            });

            // The init pair groups the ItemsSource assignment into one initialization step, and
            // the items are copied into a new list.
            tabStrip.BeginInit();
            tabStrip.ItemsSource = new List<TabStripItem>(items);
            tabStrip.EndInit();

            return tabStrip;
        }

        static TabStripItem CreateTabStripItemContent(string text, Panel content)
        {
            StackPanel stackPanel = new StackPanel
            {
                Margin = new Thickness(5, 2),
                Orientation = Orientation.Horizontal
            };

            TextBlock textBlock = TextBlocks.CreateTextBlock(text);
            textBlock.HorizontalAlignment = HorizontalAlignment.Right;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.HeadlineBigger);
            textBlock.Margin = new Thickness(5);
            stackPanel.Children.Add(textBlock);

            TabStripItem tabStripItem = SideBar.CreateDialogSideBarItem();
            tabStripItem.Content = stackPanel;
            tabStripItem.Background = Brushes.Transparent;
            // TabStrip_SelectionChanged reads this Tag to find which panel to show.
            tabStripItem.Tag = content;

            return tabStripItem;
        }

        readonly DisplayOptionsPanel mDisplayOptionsPanel;
        readonly FiltersAndConditionalFormatPanel mFiltersAndConditionalFormatPanel;
        readonly ChangesetColorsPanel mChangesetColorsPanel;
        readonly Panel mContentsPanel;
        readonly TabStrip mTabStrip;

        /// <summary>
        /// Matches the display options item's position, first, in the list built in
        /// BuildComponents, so reordering that list means updating this index.
        /// </summary>
        const int DISPLAY_OPTIONS_INDEX = 0;

        const int HEIGHT = 560;
        const int WIDTH = 800;
    }
}
