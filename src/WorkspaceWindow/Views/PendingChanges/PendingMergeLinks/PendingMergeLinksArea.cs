/*
 * Manages a collapsible grid area that lists unresolved pending merge links for each mount. It
 * owns no grid itself: the caller passes a splitter and two row definitions, and Show and Hide
 * toggle the splitter and resize those rows. Update flattens the per-mount dictionary into
 * MountPendingMergeLink rows and creates the header and table on the first non-empty data. It then
 * refills the table and rewrites the count text. Hide clears the cached rows, so the count
 * properties read 0 whenever the area is hidden.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.DataGrid.Table;
using AppUiFramework.Exceptions;

using Codice.CM.Common;
using Codice.CM.Common.Merge;
using Codice.CM.Common.Mount;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.PendingMergeLinks
{
    internal class PendingMergeLinksArea : DockPanel
    {
        internal bool HasPendingMergeLinks => PendingMergeLinksCount > 0;
        /// <summary>
        /// Counts flattened rows, not mounts; for example, two mounts with 2 and 1 links give 3.
        /// </summary>
        internal int PendingMergeLinksCount => mMountPendingMergeLinks == null ? 0 : mMountPendingMergeLinks.Count;
        internal IPlasticTable<PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink> PendingMergeLinksTable => mPendingMergeLinksTable;

        internal PendingMergeLinksArea(
            GridSplitter splitter,
            RowDefinition splitterRow,
            RowDefinition mergeLinksRow)
        {
            mSplitter = splitter;
            mSplitterRow = splitterRow;
            mMergeLinksRow = mergeLinksRow;
            // The links row's height at construction is saved here, because Hide overwrites it
            // with 0 and Show puts this value back.
            mMergeLinksRowHeight = mergeLinksRow.Height;

            // The area starts collapsed until Update receives links.
            Hide();
        }

        internal void Dispose()
        {
            // The table exists only after Update has seen non-empty data, so there may be nothing
            // to dispose.
            if (mPendingMergeLinksTable == null)
                return;

            mPendingMergeLinksTable.Dispose();
        }

        internal void Update(
            IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks)
        {
            // A dictionary that has mounts but only empty lists passes this check. In that case
            // the area shows 0 rows with the plural text.
            if (pendingMergeLinks == null || pendingMergeLinks.Count == 0)
            {
                Hide();
                return;
            }

            if (!IsVisible)
                Show();

            // The header and table are created once and reused on later updates.
            // CreatePendingMergeLinksArea also creates mPendingMergeLinksCount, which the text
            // update below needs.
            if (mPendingMergeLinksTable == null)
                CreatePendingMergeLinksArea();

            mMountPendingMergeLinks = BuildMountPendingMergeLink(pendingMergeLinks);

            PendingMergeLinksTable.FillEntriesAndSelectRows(
                mMountPendingMergeLinks,
                null,
                null);

            // Exactly one row uses the singular string. Any other count, including 0, uses the
            // plural format with the count as its argument.
            mPendingMergeLinksCount.Text = mMountPendingMergeLinks.Count == 1
                ?
                PlasticLocalization.GetString(PlasticLocalization.Name.SinglePendingMergeLink)
                :
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.MultiplePendingMergeLinks,
                    mMountPendingMergeLinks.Count);
        }

        void Show()
        {
            IsVisible = true;
            mSplitter.IsVisible = true;
            // The splitter row sizes to its content, and the links row always returns to the
            // height recorded in the constructor.
            mSplitterRow.Height = GridLength.Auto;
            mMergeLinksRow.Height = mMergeLinksRowHeight;
        }

        void Hide()
        {
            mMountPendingMergeLinks = null;

            IsVisible = false;
            mSplitter.IsVisible = false;
            // Zero-height rows leave the splitter and the table no space in the grid, in addition
            // to being invisible.
            mSplitterRow.Height = new GridLength(0);
            mMergeLinksRow.Height = new GridLength(0);
        }

        void CreatePendingMergeLinksArea()
        {
            Control panelForLabels = CreateTextPanel();
            panelForLabels.Margin = new Avalonia.Thickness(5, 0, 0, 0);
            panelForLabels.Height = 28;
            // The header is docked to the top and added before the table, so the table, added
            // last, fills the rest of this DockPanel.
            DockPanel.SetDock(panelForLabels, Dock.Top);

            // Columns, rendering, search text and sort comparers come from
            // PendingMergeLinksTableDefinition. Rows are matched using the default equality of
            // MountPendingMergeLink.
            mPendingMergeLinksTable = new PlasticTable<PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink>(
                PendingMergeLinksTableDefinition.BuildColumns(),
                PendingMergeLinksTableDefinition.BuildCellRenderFunction(),
                PendingMergeLinksTableDefinition.BuildSearchValueFunction(),
                EqualityComparer<PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink>.Default,
                PendingMergeLinksTableDefinition.BuildColumnComparers(),
                null,
                0,
                PlasticLocalization.GetString(PlasticLocalization.Name.PendingMergeLinkColumn),
                true,
                PendingMergeLinksTableDefinition.NAME,
                new Avalonia.Thickness(0, 1, 0, 0),
                null);

            Children.Add(panelForLabels);
            Children.Add(mPendingMergeLinksTable.Table);
        }

        Control CreateTextPanel()
        {
            // Kept in a field because Update rewrites its text with the row count on every call.
            mPendingMergeLinksCount = TextBlocks.CreateTextBlock();
            mPendingMergeLinksCount.FontWeight = FontWeight.Bold;

            TextBlock resolveLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.UnresolvedMergeLinks));

            resolveLabel.VerticalAlignment = VerticalAlignment.Center;

            return EntriesPacker.CreateHPanel(
                5,
                mPendingMergeLinksCount,
                resolveLabel);
        }

        List<PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink> BuildMountPendingMergeLink(
            IDictionary<MountPoint, IList<PendingMergeLink>> pendingMergeLinks)
        {
            List<PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink> pendingMergeLink =
                new List<PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink>();

            // Rows follow the dictionary's enumeration order, mount by mount, with each mount's
            // links in list order.
            foreach (KeyValuePair<MountPoint, IList<PendingMergeLink>> entry in pendingMergeLinks)
            {
                pendingMergeLink.AddRange(BuildMountPendingMergeLinks(entry.Key, entry.Value));
            }

            return pendingMergeLink;
        }

        List<PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink> BuildMountPendingMergeLinks(
            MountPoint mount,
            IList<PendingMergeLink> links)
        {
            List<PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink> pendingGroupLinks =
                new List<PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink>();

            foreach (PendingMergeLink link in links)
            {
                // Every row carries the RepSpec of the mount it came from, alongside the link
                // itself.
                pendingGroupLinks.Add(new PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink(
                    mount.RepSpec, link));
            }

            return pendingGroupLinks;
        }

        PlasticTable<PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink>
            mPendingMergeLinksTable;
        TextBlock mPendingMergeLinksCount;

        List<PlasticGui.WorkspaceWindow.PendingChanges.MountPendingMergeLink> mMountPendingMergeLinks;

        readonly GridSplitter mSplitter;
        readonly RowDefinition mSplitterRow;
        readonly RowDefinition mMergeLinksRow;
        readonly GridLength mMergeLinksRowHeight;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
