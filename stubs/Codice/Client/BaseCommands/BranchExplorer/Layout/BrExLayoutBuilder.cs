// Stand-in for the client library's branch explorer layout engine: a row per branch, the
// changesets placed by date in day columns, labels, parent and merge links, after the display
// options' filters.
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Media;
using Avalonia.Media.TextFormatting;

using AppUiFramework.Theme;
using Codice.Client.BaseCommands.BranchExplorer.ExplorerTree;
using Codice.Client.BaseCommands.LayoutFilters;

namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    public static class BrExLayoutBuilder
    {
        public const int CHANGESET_SIZE = 30;
        public const int CHANGESET_STEP = 70;
        public const int ROW_HEIGHT = 130;
        public const int BRANCH_HEIGHT = 50;
        public const int TOP = 110;
        public const int LEFT = 40;
        const int CAPTION_BADGE_WIDTH = 16;

        public static BrExLayout Build(BrExTree tree, DisplayOptions options)
        {
            BrExLayout result = new BrExLayout();

            List<BrExBranch> branches = GetVisibleBranches(tree, options);
            HashSet<long> branchIds = new HashSet<long>(branches.Select(b => b.Id));

            List<BrExChangeset> changesets = tree.GetChangesetsSortedByDate()
                .Where(c => branchIds.Contains(c.BranchId) && IsVisible(tree, c, options))
                .ToList();

            Dictionary<long, BranchDrawInfo> branchDraws = BuildBranchDraws(tree, branches, result);
            Dictionary<long, ChangesetDrawInfo> changesetDraws =
                BuildChangesetDraws(tree, changesets, branchDraws, result);

            SetParents(tree, changesetDraws);
            SetBranchBounds(tree, result.BranchDraws, changesetDraws);
            BuildLabelDraws(tree, changesetDraws, result);
            BuildMergeLinkDraws(tree, changesetDraws, result);

            result.Width = result.BranchDraws.Count == 0 ? 0 :
                Math.Max(result.BranchDraws.Max(b => b.Bounds.Right), result.ChangesetDraws.Count == 0 ?
                    0 : result.ChangesetDraws.Max(c => c.Bounds.Right)) + LEFT;
            result.Height = TOP + result.BranchDraws.Count * ROW_HEIGHT;

            BuildColumnDraws(result);
            return result;
        }

        static List<BrExBranch> GetVisibleBranches(BrExTree tree, DisplayOptions options)
        {
            List<BrExBranch> all = tree.GetBranches();
            IEnumerable<BrExBranch> result = all;

            if (!options.ShowHiddenBranches)
                result = result.Where(b => !b.IsHidden || b.FullName == tree.CurrentBranchName);

            if (options.BranchFilter != null && options.BranchFilter.BranchGuids != null &&
                options.BranchFilter.BranchGuids.Count > 0)
            {
                HashSet<long> selected = new HashSet<long>(all
                    .Where(b => options.BranchFilter.Contains(b.Guid)).Select(b => b.Id));

                if (options.ShowRelatedBranches)
                    AddRelatedBranches(tree, selected);

                result = result.Where(b => selected.Contains(b.Id));
            }

            if (options.DisplayOnlyPendingToMergeBranches)
                result = result.Where(b => tree.IsPendingToMerge(b) || b.FullName == tree.CurrentBranchName);

            return ApplyRelayout(OrderByHierarchy(result.ToList()), options.BranchRelayout);
        }

        // The rows of the relaid-out branches take them in the user's order; the rest keep theirs.
        static List<BrExBranch> ApplyRelayout(List<BrExBranch> branches, List<Guid> relayout)
        {
            if (relayout == null || relayout.Count == 0)
                return branches;

            Queue<BrExBranch> moved = new Queue<BrExBranch>(branches
                .Where(b => relayout.Contains(b.Guid)).OrderBy(b => relayout.IndexOf(b.Guid)));

            return branches.Select(b => relayout.Contains(b.Guid) ? moved.Dequeue() : b).ToList();
        }

        // Parents of the selected branches and the branches merged to or from them.
        static void AddRelatedBranches(BrExTree tree, HashSet<long> selected)
        {
            Dictionary<long, BrExChangeset> byId = tree.GetChangesetsSortedByDate().ToDictionary(c => c.Id);

            foreach (BrExBranch branch in tree.GetBranches().Where(b => selected.Contains(b.Id)).ToList())
            {
                for (BrExBranch parent = FindBranch(tree, branch.ParentBranchId); parent != null;
                     parent = FindBranch(tree, parent.ParentBranchId))
                    selected.Add(parent.Id);
            }

            foreach (BrExMergeLink link in tree.MergeLinks.ToList())
            {
                BrExChangeset src, dst;
                if (!byId.TryGetValue(link.SourceChangesetId, out src) ||
                    !byId.TryGetValue(link.DestinationChangesetId, out dst))
                    continue;

                if (selected.Contains(src.BranchId) || selected.Contains(dst.BranchId))
                {
                    selected.Add(src.BranchId);
                    selected.Add(dst.BranchId);
                }
            }
        }

        static List<BrExBranch> OrderByHierarchy(List<BrExBranch> branches)
        {
            List<BrExBranch> result = new List<BrExBranch>();
            HashSet<long> ids = new HashSet<long>(branches.Select(b => b.Id));

            foreach (BrExBranch root in branches.Where(b => !ids.Contains(b.ParentBranchId)).OrderBy(b => b.Id))
                AddWithChildren(root, branches, result);

            return result;
        }

        static void AddWithChildren(BrExBranch branch, List<BrExBranch> branches, List<BrExBranch> result)
        {
            result.Add(branch);

            foreach (BrExBranch child in branches.Where(b => b.ParentBranchId == branch.Id).OrderBy(b => b.Id))
                AddWithChildren(child, branches, result);
        }

        static bool IsVisible(BrExTree tree, BrExChangeset changeset, DisplayOptions options)
        {
            if (changeset.Id == tree.CurrentChangesetId)
                return true;

            DateTime? since = options.DateFilter == null ? null : options.DateFilter.GetSinceDate();
            if (since.HasValue && changeset.TimeStamp < since.Value)
                return false;

            if (options.UserFilter != null && options.UserFilter.Seids != null &&
                options.UserFilter.Seids.Count > 0 && !options.UserFilter.Contains(changeset.Owner))
                return false;

            if (options.DisplayOnlyRelevantChangesets && !tree.IsRelevant(changeset.Id))
                return false;

            return true;
        }

        static Dictionary<long, BranchDrawInfo> BuildBranchDraws(
            BrExTree tree, List<BrExBranch> branches, BrExLayout layout)
        {
            Dictionary<long, BranchDrawInfo> result = new Dictionary<long, BranchDrawInfo>();

            for (int row = 0; row < branches.Count; row++)
            {
                BrExBranch branch = branches[row];
                BranchDrawInfo draw = new BranchDrawInfo
                {
                    Id = branch.Id,
                    Row = row,
                    Tag = branch,
                    Guid = branch.Guid,
                    Caption = branch.FullName,
                    IsHidden = branch.IsHidden,
                    IsWorkspaceBranch = branch.FullName == tree.CurrentBranchName
                };
                result[branch.Id] = draw;
                layout.BranchDraws.Add(draw);
            }

            return result;
        }

        static Dictionary<long, ChangesetDrawInfo> BuildChangesetDraws(
            BrExTree tree,
            List<BrExChangeset> changesets,
            Dictionary<long, BranchDrawInfo> branchDraws,
            BrExLayout layout)
        {
            Dictionary<long, ChangesetDrawInfo> result = new Dictionary<long, ChangesetDrawInfo>();
            DateTime lastDay = DateTime.MinValue;
            int column = -1;

            for (int i = 0; i < changesets.Count; i++)
            {
                BrExChangeset changeset = changesets[i];
                BranchDrawInfo branch = branchDraws[changeset.BranchId];

                if (changeset.TimeStamp.Date != lastDay)
                {
                    lastDay = changeset.TimeStamp.Date;
                    column++;
                }

                ChangesetDrawInfo draw = new ChangesetDrawInfo
                {
                    Tag = changeset,
                    Guid = changeset.Guid,
                    Caption = changeset.Id.ToString(),
                    Column = column,
                    Branch = branch,
                    IsWorkspaceChangeset = changeset.Id == tree.CurrentChangesetId,
                    IsRelevant = tree.IsRelevant(changeset.Id),
                    Bounds = new BrExRectangle(
                        LEFT + CHANGESET_STEP / 2 + i * CHANGESET_STEP,
                        RowTop(branch.Row) + (BRANCH_HEIGHT - CHANGESET_SIZE) / 2,
                        CHANGESET_SIZE, CHANGESET_SIZE)
                };

                if (branch.InitChangeset == null)
                    branch.InitChangeset = draw;
                branch.EndChangeset = draw;

                result[changeset.Id] = draw;
                layout.ChangesetDraws.Add(draw);
            }

            return result;
        }

        static void SetParents(BrExTree tree, Dictionary<long, ChangesetDrawInfo> draws)
        {
            Dictionary<long, BrExChangeset> byId = tree.GetChangesetsSortedByDate().ToDictionary(c => c.Id);

            foreach (ChangesetDrawInfo draw in draws.Values)
            {
                BrExChangeset changeset = (BrExChangeset)draw.Tag;

                ChangesetDrawInfo parent;
                draws.TryGetValue(changeset.ParentId, out parent);
                draw.Parent = parent;

                long ancestorId = changeset.ParentId;
                while (parent == null && byId.ContainsKey(ancestorId))
                {
                    ancestorId = byId[ancestorId].ParentId;
                    draws.TryGetValue(ancestorId, out parent);
                }
                draw.RelevantParent = parent;
            }
        }

        static void SetBranchBounds(
            BrExTree tree, List<BranchDrawInfo> branches, Dictionary<long, ChangesetDrawInfo> changesets)
        {
            foreach (BranchDrawInfo branch in branches)
            {
                BrExBranch brExBranch = (BrExBranch)branch.Tag;
                ChangesetDrawInfo baseChangeset;
                changesets.TryGetValue(brExBranch.BaseChangesetId, out baseChangeset);
                branch.BaseChangeset = baseChangeset;

                int top = RowTop(branch.Row);

                if (branch.IsEmpty())
                {
                    int left = baseChangeset == null ? LEFT : baseChangeset.Bounds.Right + CHANGESET_STEP / 2;
                    branch.Bounds = new BrExRectangle(
                        left, top, Math.Max(2 * CHANGESET_STEP, CaptionWidth(branch)), BRANCH_HEIGHT);
                    continue;
                }

                int start = branch.InitChangeset.Bounds.Left - 15;
                int end = branch.EndChangeset.Bounds.Right + 15;
                branch.Bounds = new BrExRectangle(
                    start, top, Math.Max(end - start, CaptionWidth(branch)), BRANCH_HEIGHT);
            }
        }

        // A branch leaves its caption the room the client draws it in (the largest font, bold,
        // past a badge), so a branch of few changesets shows its whole name.
        static int CaptionWidth(BranchDrawInfo branch)
        {
            TextLayout caption = new TextLayout(branch.Caption, new Typeface(
                ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.SegoeUi), weight: FontWeight.SemiBold),
                ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Huge), null);
            return (int)Math.Ceiling(caption.WidthIncludingTrailingWhitespace) + CAPTION_BADGE_WIDTH;
        }

        static void BuildLabelDraws(
            BrExTree tree, Dictionary<long, ChangesetDrawInfo> changesets, BrExLayout layout)
        {
            foreach (IGrouping<long, BrExLabel> labels in tree.GetLabels().GroupBy(l => l.ChangesetId))
            {
                ChangesetDrawInfo changeset;
                if (!changesets.TryGetValue(labels.Key, out changeset))
                    continue;

                BrExLabel[] array = labels.OrderBy(l => l.Id).ToArray();
                int centerX = changeset.Bounds.X + changeset.Bounds.Width / 2;
                int centerY = changeset.Bounds.Y + changeset.Bounds.Height / 2;

                layout.LabelDraws.Add(new LabelDrawInfo
                {
                    Labels = array,
                    Changeset = changeset,
                    Tag = array[0],
                    Guid = array[0].Guid,
                    Caption = string.Join(" ", array.Select(l => l.Name)),
                    Bounds = new BrExRectangle(centerX - 29, centerY - 29, 58, 58)
                });
            }
        }

        static void BuildMergeLinkDraws(
            BrExTree tree, Dictionary<long, ChangesetDrawInfo> changesets, BrExLayout layout)
        {
            foreach (BrExMergeLink link in tree.MergeLinks)
            {
                ChangesetDrawInfo source, destination;
                if (!changesets.TryGetValue(link.SourceChangesetId, out source))
                    continue;

                if (link.Pending)
                    destination = GetCheckoutChangeset(tree, changesets, layout);
                else
                    changesets.TryGetValue(link.DestinationChangesetId, out destination);

                if (destination == null)
                    continue;

                layout.MergeLinkDraws.Add(new LinkDrawInfo
                {
                    MergeType = link.MergeType,
                    Pending = link.Pending,
                    SourceChangeset = source,
                    DestinationChangeset = destination,
                    Tag = link,
                    Guid = Guid.NewGuid(),
                    Bounds = Union(source.Bounds, destination.Bounds)
                });
            }
        }

        // The changeset a pending merge will create, drawn after the workspace's changeset.
        static ChangesetDrawInfo GetCheckoutChangeset(
            BrExTree tree, Dictionary<long, ChangesetDrawInfo> changesets, BrExLayout layout)
        {
            ChangesetDrawInfo result = layout.ChangesetDraws.FirstOrDefault(c => c.IsCheckoutChangeset);
            if (result != null)
                return result;

            ChangesetDrawInfo home;
            if (!changesets.TryGetValue(tree.CurrentChangesetId, out home))
                return null;

            result = new ChangesetDrawInfo
            {
                Tag = new BrExChangeset
                {
                    Id = -1, ObjectId = -1, Guid = Guid.NewGuid(), TimeStamp = DateTime.Now,
                    BranchId = ((BrExChangeset)home.Tag).BranchId, ParentId = ((BrExChangeset)home.Tag).Id,
                    SourceRepInfo = tree.GetMainRepInfo()
                },
                Caption = "CO",
                Column = home.Column,
                Branch = home.Branch,
                Parent = home,
                RelevantParent = home,
                IsCheckoutChangeset = true,
                Bounds = new BrExRectangle(
                    layout.ChangesetDraws.Max(c => c.Bounds.Right) + CHANGESET_STEP - CHANGESET_SIZE,
                    home.Bounds.Y, CHANGESET_SIZE, CHANGESET_SIZE)
            };
            result.Guid = ((BrExChangeset)result.Tag).Guid;
            home.Branch.EndChangeset = result;
            home.Branch.Bounds = new BrExRectangle(home.Branch.Bounds.X, home.Branch.Bounds.Y,
                result.Bounds.Right + 15 - home.Branch.Bounds.X, home.Branch.Bounds.Height);
            layout.ChangesetDraws.Add(result);
            return result;
        }

        static void BuildColumnDraws(BrExLayout layout)
        {
            List<IGrouping<int, ChangesetDrawInfo>> columns = layout.ChangesetDraws
                .Where(c => !c.IsCheckoutChangeset).GroupBy(c => c.Column).OrderBy(g => g.Key).ToList();

            foreach (IGrouping<int, ChangesetDrawInfo> column in columns)
            {
                int left = column.Min(c => c.Bounds.Left) - (CHANGESET_STEP - CHANGESET_SIZE) / 2;
                int right = column.Max(c => c.Bounds.Right) + (CHANGESET_STEP - CHANGESET_SIZE) / 2;

                layout.ColumnDraws.Add(new ColumnDrawInfo
                {
                    Tag = column.Key,
                    TotalColumns = columns.Count,
                    Caption = ((BrExChangeset)column.First().Tag).TimeStamp.ToString("d"),
                    Bounds = new BrExRectangle(left, 0, right - left, layout.Height)
                });
            }
        }

        static BrExRectangle Union(BrExRectangle a, BrExRectangle b)
        {
            int left = Math.Min(a.Left, b.Left);
            int top = Math.Min(a.Top, b.Top);
            return new BrExRectangle(left, top,
                Math.Max(a.Right, b.Right) - left, Math.Max(a.Bottom, b.Bottom) - top);
        }

        static int RowTop(int row)
        {
            return TOP + row * ROW_HEIGHT;
        }

        static BrExBranch FindBranch(BrExTree tree, long id)
        {
            return tree.GetBranches().FirstOrDefault(b => b.Id == id);
        }
    }
}
