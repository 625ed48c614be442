/*
 * Defines how the sync view tree is built and shown: its columns, which nodes expand, how each
 * column sorts, what each cell shows and what search matches. The tree holds source and target
 * categories, pending and excluded branch categories, status rows, pending branches and excluded
 * branches. Cell text, text sorting and search all go through GetColumnText, which sends each node
 * kind to SyncObjectView, so they agree on what a row says. Columns are identified by their
 * localized header strings. The comparer keys and the name-column checks must therefore use the
 * same localized names that BuildColumns gives the headers.
 */
using System;
using System.Collections.Generic;

using Avalonia.Media;
using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;

using AppUiFramework.Theme;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Sync;
using PlasticGui.WorkspaceWindow.Sync.Details;

namespace PlasticAvalonia.WorkspaceWindow.Views.Sync
{
    internal static class SyncViewTreeDefinition
    {
        internal const string NAME = "SyncViewTree";

        /// <summary>
        /// Columns run Name, Comment, Creation date, Owner, Guid. Only the name column uses Tree
        /// rendering, so only it draws the hierarchy. Widths come from the constants at the end of
        /// the class.
        /// </summary>
        internal static PlasticTableColumn[] BuildColumns()
        {
            PlasticTableColumn[] result =
            {
                new PlasticTableColumn(
                   PlasticLocalization.GetString(PlasticLocalization.Name.LblBranchName),
                   OBJECT_NAME_WIDTH,
                   PlasticTableColumn.Render.Tree),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LblComment),
                    COMMENT_WIDTH,
                    PlasticTableColumn.Render.Normal),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LblCreationDate),
                    CREATION_DATE_WIDTH,
                    PlasticTableColumn.Render.Normal),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LblOwner),
                    CREATED_BY_WIDTH,
                    PlasticTableColumn.Render.Normal),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.LblGuid),
                    GUID_WIDTH,
                    PlasticTableColumn.Render.Normal)
            };

            return result;
        }

        /// <summary>
        /// Source and pending branch categories always report as expandable. Target and excluded
        /// categories do so unless their status is Loading. Every other node, such as branch and
        /// status rows, returns false.
        /// </summary>
        internal static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandFunction()
        {
            return delegate (IPlasticTree tree, IPlasticTreeNode node)
            {
                if (node is SyncReplicationSourceCategory)
                    return true;

                if (node is SyncReplicationTargetCategory)
                {
                    if (((SyncReplicationTargetCategory)node).Status.Type
                        == StatusType.Loading)
                        return false;

                    return true;
                }

                if (node is PendingBranchCategory)
                    return true;

                if (node is ExcludedBranchCategory)
                {
                    if (((ExcludedBranchCategory)node).Status.Type
                        == StatusType.Loading)
                        return false;

                    return true;
                }

                return false;
            };
        }

        /// <summary>
        /// Each comparer is keyed by the same localized header as its column. In the text columns,
        /// any node other than a pending or excluded branch sorts by an empty string, so categories
        /// and status rows compare as equal to each other.
        /// </summary>
        internal static Dictionary<string, System.Collections.Generic.IComparer<IPlasticTreeNode>> BuildColumnComparers()
        {
            return new Dictionary<string, System.Collections.Generic.IComparer<IPlasticTreeNode>>()
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.LblBranchName),
                    BuildPlasticTableComparer<IPlasticTreeNode>.Build(
                        PlasticTableColumn.Type.Regular,
                        delegate(IPlasticTreeNode r)
                        {
                            if (!HasColumnComparer(r))
                                return string.Empty;
                            return GetColumnText(PlasticLocalization.GetString(PlasticLocalization.Name.LblBranchName), r);
                        })
                },

                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.LblComment),
                    BuildPlasticTableComparer<IPlasticTreeNode>.Build(
                       PlasticTableColumn.Type.Regular,
                       delegate(IPlasticTreeNode r)
                       {
                           if (!HasColumnComparer(r))
                               return string.Empty;
                           return GetColumnText(PlasticLocalization.GetString(PlasticLocalization.Name.LblComment), r);
                       })
                },

                {
                     PlasticLocalization.GetString(PlasticLocalization.Name.LblCreationDate),
                     BuildPlasticTableComparer<IPlasticTreeNode>.Build(
                         PlasticTableColumn.Type.Date,
                         delegate(IPlasticTreeNode r)
                         {
                             // Pending branches sort by the branch's LocalTimeStamp and excluded
                             // branches by UtcDate. Any other node gets DateTime.MinValue, the
                             // smallest possible value, so all of them tie at one end of the date
                             // order.
                             if (r is PendingBranchInfo)
                                 return ((PendingBranchInfo)r).PendingBranch.Branch.LocalTimeStamp;

                             if (r is ExcludedBranch)
                                 return ((ExcludedBranch)r).UtcDate;

                             return DateTime.MinValue;
                         })
                },

                {
                     PlasticLocalization.GetString(PlasticLocalization.Name.LblOwner),
                     BuildPlasticTableComparer<IPlasticTreeNode>.Build(
                        PlasticTableColumn.Type.Regular,
                        delegate(IPlasticTreeNode r)
                        {
                            if (!HasColumnComparer(r))
                                return string.Empty;

                            return GetColumnText(PlasticLocalization.GetString(PlasticLocalization.Name.LblOwner), r);
                        })
                 },

                {
                     PlasticLocalization.GetString(PlasticLocalization.Name.LblGuid),
                     BuildPlasticTableComparer<IPlasticTreeNode>.Build(
                        PlasticTableColumn.Type.Regular,
                        delegate(IPlasticTreeNode r)
                        {
                            if (!HasColumnComparer(r))
                                return string.Empty;

                            return GetColumnText(PlasticLocalization.GetString(PlasticLocalization.Name.LblGuid), r);

                        }
                     )
                 },
            };
        }

        internal static Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction()
        {
            return delegate (string columnName, IPlasticTreeNode node)
            {
                // Only the name column gets an icon and the Icon style. Every other column gets a
                // null image and the Normal style.
                bool isNameColumn = columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblBranchName);

                return new PlasticTableCell(
                    GetColumnText(columnName, node),
                    isNameColumn ? GetImageType(node) : null,
                    isNameColumn ? PlasticTableCell.StyleType.Icon : PlasticTableCell.StyleType.Normal);
            };
        }

        /// <summary>
        /// Search matches only the name column text, so category headers and status rows can also
        /// be found by what their name cell shows.
        /// </summary>
        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction()
        {
            return delegate (IPlasticTreeNode node)
            {
                return GetColumnText(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.LblBranchName),
                    node);
            };
        }

        /// <summary>
        /// Node kinds are checked in a fixed order and the first match returns. Pending and
        /// excluded branch categories show their header text only in the name column and an empty
        /// string in all others. Sources, targets and status rows let SyncObjectView choose the
        /// text for each column. An unknown node kind gives an empty string.
        /// </summary>
        static string GetColumnText(
            string columnName,
            IPlasticTreeNode node)
        {
            bool isNameColumn = columnName == PlasticLocalization.GetString(PlasticLocalization.Name.LblBranchName);

            if (node is SyncReplicationSourceCategory)
            {
                return SyncObjectView.GetColumnText(
                    ((SyncReplicationSourceCategory)node).SyncReplicationSource,
                    columnName);
            }

            if (node is SyncReplicationTargetCategory)
            {
                return SyncObjectView.GetColumnText(
                    ((SyncReplicationTargetCategory)node).SyncReplicationTarget,
                    columnName);
            }

            if (node is PendingBranchCategory)
            {
                return isNameColumn ? ((PendingBranchCategory)node).GetHeaderText() : string.Empty;
            }

            if (node is ExcludedBranchCategory)
            {
                return isNameColumn ? ((ExcludedBranchCategory)node).GetHeaderText() : string.Empty;
            }

            if (node is Status)
            {
                return SyncObjectView.GetColumnText(
                    (Status)node, columnName);
            }

            PendingBranchInfo pendingBranch = node as PendingBranchInfo;

            if (pendingBranch != null)
            {
                // Branch rows also pass the server taken from the node, along with the branch and
                // the column name.
                return SyncObjectView.GetColumnText(
                    pendingBranch.PendingBranch,
                    columnName,
                    pendingBranch.GetServer());
            }

            ExcludedBranch excludedBranch = node as ExcludedBranch;

            if (excludedBranch != null)
            {
                return SyncObjectView.GetColumnText(
                    excludedBranch,
                    columnName,
                    excludedBranch.GetServer());
            }

            return string.Empty;
        }

        /// <summary>
        /// Picks the name-column icon by node kind in the same order as GetColumnText. A pending
        /// branch whose HasOutgoingIncomingConflict is set gets the warning branch icon instead of
        /// the plain branch icon. Unknown node kinds get no icon.
        /// </summary>
        static IImage GetImageType(IPlasticTreeNode node)
        {
            if (node is SyncReplicationSourceCategory)
                return PlasticImages.GetImage(PlasticImages.Name.Origin, ThemeBrushes.Name.Foreground);

            if (node is SyncReplicationTargetCategory)
                return PlasticImages.GetImage(PlasticImages.Name.Destination, ThemeBrushes.Name.Foreground);

            if (node is PendingBranchCategory)
                return GetPendingBranchCategoryIcon((PendingBranchCategory)node);

            if (node is ExcludedBranchCategory)
                return PlasticImages.GetImage(PlasticImages.Name.BranchesExcluded, ThemeBrushes.Name.Foreground);

            if (node is Status)
                return GetStatusIcon((Status)node);

            PendingBranchInfo pendingBranch = node as PendingBranchInfo;

            if (pendingBranch != null)
            {
                return pendingBranch.HasOutgoingIncomingConflict ?
                    PlasticImages.GetWarningBranchIcon(ThemeBrushes.Name.Foreground) :
                    PlasticImages.GetImage(PlasticImages.Name.Branch, ThemeBrushes.Name.Foreground);
            }

            if (node is ExcludedBranch)
                return PlasticImages.GetImage(PlasticImages.Name.Branch, ThemeBrushes.Name.Foreground);

            return null;
        }

        /// <summary>
        /// Direction icons are requested without a theme brush, unlike most other icons here. A
        /// category type other than Outgoing or Incoming gets null.
        /// </summary>
        static IImage GetPendingBranchCategoryIcon(PendingBranchCategory category)
        {
            switch (category.CategoryType)
            {
                case PendingBranchCategory.Type.Outgoing:
                    return PlasticImages.GetImage(PlasticImages.Name.Outgoing);
                case PendingBranchCategory.Type.Incoming:
                    return PlasticImages.GetImage(PlasticImages.Name.Incoming);
            }

            return null;
        }

        /// <summary>
        /// Error, Warning and Info have icons. Every other status type, such as Success or Loading,
        /// falls to default and shows no icon.
        /// </summary>
        static IImage GetStatusIcon(Status status)
        {
            switch (status.Type)
            {
                case StatusType.Error:
                    return PlasticImages.GetImage(PlasticImages.Name.ErrorMessage);
                case StatusType.Warning:
                    return PlasticImages.GetImage(PlasticImages.Name.WarnMessage);
                case StatusType.Info:
                    return PlasticImages.GetImage(PlasticImages.Name.NotificationBell);
                default:
                    return null;
            }
        }

        /// <summary>
        /// True only for pending and excluded branch rows. The text comparers use it to sort every
        /// other row as an empty string.
        /// </summary>
        static bool HasColumnComparer(IPlasticTreeNode node)
        {
            if (node is PendingBranchInfo)
                return true;

            if (node is ExcludedBranch)
                return true;

            return false;
        }

        /// <summary>
        /// Default column widths, passed to PlasticTableColumn by BuildColumns in the same order as
        /// the columns.
        /// </summary>
        const int OBJECT_NAME_WIDTH = 470;
        const int COMMENT_WIDTH = 335;
        const int CREATION_DATE_WIDTH = 175;
        const int CREATED_BY_WIDTH = 210;
        const int GUID_WIDTH = 270;
    }
}
