/*
 * A tooltip-styled border that hosts a merge request info view. SetInfo sizes and pads the border
 * depending on how many merge requests it gets, then passes the list on to the view. Dispose only
 * disposes the hosted view.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Media;

using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.MergeRequest;

using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest
{
    internal class MergeRequestTooltip : Border
    {
        internal MergeRequestInfoView InfoView => mInfoView;

        internal MergeRequestTooltip(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            MergeRequestWindowLauncher mergeRequestWindowLauncher)
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.TooltipBackground);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.TooltipBorder);
            BorderThickness = new Avalonia.Thickness(1);
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Main);
            BoxShadow = ThemeBoxShadows.GetBoxShadows(ThemeBoxShadows.Name.Main);
            Margin = ThemeMargins.GetMargin(ThemeMargins.Name.Window);

            // MaxWidth is also the MinWidth that SetInfo uses when several merge requests can be
            // browsed.
            MaxWidth = WIDTH;

            mInfoView = new MergeRequestInfoView(
                wkInfo,
                repSpec,
                mergeRequestWindowLauncher);
            Child = mInfoView;
        }

        internal void SetInfo(List<MergeRequestData> mergeRequests)
        {
            // With more than one merge request the view lets the user browse them. The tooltip is
            // then fixed at its full 450 width and padded differently.
            bool canBrowseDifferentMergeRequests = mergeRequests.Count > 1;

            // A single merge request may shrink to 350, while several pin MinWidth to MaxWidth so
            // the width stays fixed when paging between them.
            MinWidth = canBrowseDifferentMergeRequests
                ? MaxWidth
                : MIN_WIDTH;

            // With several merge requests the top padding drops from 15 to 9 and the bottom grows
            // from 20 to 30.
            Padding = new Avalonia.Thickness(
                20,
                canBrowseDifferentMergeRequests ? 9 : 15,
                20,
                canBrowseDifferentMergeRequests ? 30 : 20);

            mInfoView.SetInfo(mergeRequests);
        }

        /// <summary>
        /// There is no IDisposable here, so the owner has to call this explicitly to release the
        /// info view.
        /// </summary>
        internal void Dispose()
        {
            mInfoView.Dispose();
        }

        const double WIDTH = 450;
        const double MIN_WIDTH = 350;

        readonly MergeRequestInfoView mInfoView;
    }
}
