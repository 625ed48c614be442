/*
 * Shows an HTML banner above a workspace and keeps it hidden until there is something to show.
 * ShowForWorkspace hides the banner and asks GetBannerContent to fetch content, passing itself as
 * the IUpdateBanner callback. The content comes back through ForContent, which loads it, sizes the
 * panel to fit and makes the banner visible. The HTML panel comes from a replaceable static
 * factory, and if building it fails the banner can never be shown.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using TheArtOfDev.HtmlRenderer.Avalonia;

using PlasticGui.Banner;
using AppUiFramework;
using AppUiFramework.Theme;

using Codice.CM.Common;
using Codice.LogWrapper;

namespace PlasticAvalonia.WorkspaceWindow.Banner
{
    internal class Banner :
        DockPanel,
        GetBannerContent.IUpdateBanner
    {
        // Exposed for testability purposes
        internal string HtmlText { get { return mHtmlPanel.Text; } }
        /// <summary>
        /// Static and assignable, so the way the panel is built can be swapped out; BuildComponents
        /// calls it once for each Banner.
        /// </summary>
        internal static Func<HtmlPanel> HtmlPanelFactory = () =>
        {
            HtmlPanel panel = new HtmlPanel();
            panel.MinHeight = 0;
            panel.HorizontalAlignment = HorizontalAlignment.Left;
            panel.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.TreeViewBackground);
            return panel;
        };

        internal Banner()
        {
            // Stays hidden until LoadBannerContent receives non-empty content.
            IsVisible = false;
            BuildComponents();
        }

        internal void ShowForWorkspace(WorkspaceInfo wkInfo)
        {
            // mHtmlPanel is still null when HtmlPanelFactory threw in BuildComponents, so the
            // banner never appears in that case.
            if (mHtmlPanel == null)
                return;

            // Hides the previous banner before asking for new content, so a workspace with no
            // content leaves the banner hidden.
            IsVisible = false;
            GetBannerContent.ForWorkspace(wkInfo, this);
        }

        void GetBannerContent.IUpdateBanner.ForContent(string bannerContent)
        {
            LoadBannerContent(bannerContent);
        }

        void LoadBannerContent(string bannerRawContent)
        {
            // Null or empty content keeps the banner hidden and leaves the old text in the panel.
            if (string.IsNullOrEmpty(bannerRawContent))
                return;

            mHtmlPanel.Text = bannerRawContent;
            // Measuring against infinite space gives the height the rendered HTML needs, and
            // fixing Height to it makes the panel exactly that tall.
            mHtmlPanel.Measure(Size.Infinity);
            var size = mHtmlPanel.DesiredSize;
            mHtmlPanel.Height = size.Height;
            IsVisible = true;
        }

        void BuildComponents()
        {
            var separator = ControlBuilder.Separators.CreateHorizontalSeparator();
            separator.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.PlasticBlue);

            try
            {
                mHtmlPanel = HtmlPanelFactory();

                this.AddChildren(
                    separator,
                    null,
                    mHtmlPanel,
                    null);
            }
            catch (Exception ex)
            {
                // The error is logged, not rethrown, so the window still builds; mHtmlPanel stays
                // null and ShowForWorkspace does nothing from then on.
                mLog.ErrorFormat("Error initializing the HtmlPanel control: {0}", ex.Message);
                // Log the stack trace for investigation
                mLog.DebugFormat("Stack trace: {0}", ex.StackTrace);
                if (ex.InnerException != null)
                {
                    mLog.ErrorFormat("Inner exception: {0}", ex.InnerException.Message);
                    mLog.DebugFormat("Inner exception stack trace: {0}", ex.InnerException.StackTrace);
                }
            }
        }

        HtmlPanel mHtmlPanel;

        static readonly ILog mLog = LogManager.GetLogger("Banner");
    }
}
