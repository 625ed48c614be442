/*
 * Finds draw objects in a laid-out branch explorer: the changeset nearest a point, the newest or
 * home object, a changeset by id, and the neighbour to move to in each of four directions from a
 * selected changeset, branch or label. The public direction methods check the runtime type of the
 * current object and pass the matching candidate lists from the BrExLayout to shared scans.
 * Vertical moves pick the nearest candidate by squared distance among those strictly above or
 * below. Branches are the exception and move exactly one row. Horizontal moves keep only
 * candidates on the same row and rank them by horizontal gap. Each lookup returns null when
 * nothing qualifies.
 */
using System.Collections.Generic;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.Layout;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    internal static class FindDrawInfo
    {
        /// <summary>
        /// Scans every draw and keeps the one whose top-left corner is closest to the target's
        /// top-left corner by squared distance. Ties keep the earlier entry. The target itself is
        /// not skipped, so if it is in the list it wins at distance zero.
        /// </summary>
        internal static ChangesetDrawInfo GetNearestChangeset(
            ChangesetDrawInfo targetChangesetDraw,
            List<ChangesetDrawInfo> changesetDraws)
        {
            // An empty list gives null without reading the target.
            if (changesetDraws.Count == 0)
                return null;

            ChangesetDrawInfo nearestChangeset = null;

            double minDistance = double.MaxValue;
            foreach (ChangesetDrawInfo changesetDraw in changesetDraws)
            {
                double distance = DistanceSquared(
                    changesetDraw.Bounds.X,
                    changesetDraw.Bounds.Y,
                    targetChangesetDraw.Bounds.X,
                    targetChangesetDraw.Bounds.Y);

                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearestChangeset = changesetDraw;
                }
            }

            return nearestChangeset;
        }

        /// <summary>
        /// Picks the changeset with the largest Column, starting from the first entry; because
        /// IsNewest uses a strict comparison, the earliest in the list is kept among equal columns.
        /// </summary>
        internal static ChangesetDrawInfo GetNewestChangeset(List<ChangesetDrawInfo> changesetDraws)
        {
            if (changesetDraws.Count == 0)
                return null;

            ChangesetDrawInfo newestChangeset = changesetDraws[0];

            foreach (ChangesetDrawInfo changeset in changesetDraws)
            {
                if (IsNewest(changeset, newestChangeset))
                    newestChangeset = changeset;
            }

            return newestChangeset;
        }

        /// <summary>
        /// The workspace branch is returned only when it is empty. Otherwise, or when no branch is
        /// flagged as the workspace branch, the result is the first changeset flagged as the
        /// workspace changeset, which may be null.
        /// </summary>
        internal static ObjectDrawInfo GetHomeDrawInfo(
            List<ChangesetDrawInfo> changesetDraws,
            List<BranchDrawInfo> branchDraws)
        {
            BranchDrawInfo homeBranch = GetHomeBranch(branchDraws);

            if (homeBranch != null && homeBranch.IsEmpty())
                return homeBranch;

            return GetHomeChangeset(changesetDraws);
        }

        /// <summary>
        /// Linear search by id that returns null when no id matches; each Tag reached must be a
        /// BrExChangeset, since it is cast before comparing.
        /// </summary>
        internal static ChangesetDrawInfo GetChangeset(
            List<ChangesetDrawInfo> changesets, 
            long changesetId)
        {
            foreach(ChangesetDrawInfo changeset in changesets)
            {
                BrExChangeset brExChangeset = (BrExChangeset)changeset.Tag;

                if (brExChangeset.Id == changesetId)
                    return changeset;
            }

            return null;
        }

        /// <summary>
        /// Branches move by layout row, while changesets and labels move by vertical pixel position
        /// within their own kind; any other draw type gives null.
        /// </summary>
        internal static ObjectDrawInfo GetObjectOnTop(ObjectDrawInfo drawInfo, BrExLayout layout)
        {
            if (drawInfo is ChangesetDrawInfo)
                return GetClosestChangesetOnTop(drawInfo, layout);

            if (drawInfo is BranchDrawInfo)
                return GetClosestBranchOnTop((BranchDrawInfo)drawInfo, layout);

            if (drawInfo is LabelDrawInfo)
                return GetClosestLabelOnTop(drawInfo, layout);

            return null;
        }

        /// <summary>
        /// Mirror of GetObjectOnTop in the downward direction.
        /// </summary>
        internal static ObjectDrawInfo GetObjectOnBottom(ObjectDrawInfo drawInfo, BrExLayout layout)
        {
            if (drawInfo is ChangesetDrawInfo)
                return GetClosestChangesetOnBottom(drawInfo, layout);

            if (drawInfo is BranchDrawInfo)
                return GetClosestBranchOnBottom((BranchDrawInfo)drawInfo, layout);

            if (drawInfo is LabelDrawInfo)
                return GetClosestLabelOnBottom(drawInfo, layout);

            return null;
        }

        /// <summary>
        /// With Shift, a changeset or label may move to the nearest object of either kind; without
        /// it, the search stays within the current object's kind. Shift does not change branch
        /// navigation.
        /// </summary>
        internal static ObjectDrawInfo GetObjectOnRight(
            ObjectDrawInfo drawInfo, 
            BrExLayout layout,
            bool isShiftPressed)
        {
            if (drawInfo is ChangesetDrawInfo)
            {
                if (isShiftPressed)
                    return GetClosestChangesetOrLabelOnRight(drawInfo, layout);

                return GetClosestChangesetOnRight(drawInfo, layout);
            }

            if (drawInfo is BranchDrawInfo)
                return GetClosestBranchOnRight(drawInfo, layout);

            if (drawInfo is LabelDrawInfo)
            {
                if (isShiftPressed)
                    return GetClosestChangesetOrLabelOnRight(drawInfo, layout);

                return GetClosestLabelOnRight(drawInfo, layout);
            }

            return null;
        }

        /// <summary>
        /// For a changeset, Shift is checked before Alt, so with both pressed the mixed
        /// changeset-or-label search wins. With neither pressed, moving left follows history to the
        /// parent changeset instead of searching by position, and that parent may lie on another
        /// row.
        /// </summary>
        internal static ObjectDrawInfo GetObjectOnLeft(
            ObjectDrawInfo drawInfo,
            BrExLayout layout,
            bool isShiftPressed,
            bool isAltPressed,
            bool displayOnlyRelevantParents)
        {
            if (drawInfo is ChangesetDrawInfo)
            {
                if (isShiftPressed)
                    return GetClosestChangesetOrLabelOnLeft(drawInfo, layout);

                if (isAltPressed)
                    return GetClosestChangesetOnLeft(drawInfo, layout);

                return GetParentChangeset((ChangesetDrawInfo)drawInfo, displayOnlyRelevantParents);
            }

            if (drawInfo is BranchDrawInfo)
                return GetClosestBranchOnLeft(drawInfo, layout);

            if (drawInfo is LabelDrawInfo)
            {
                if (isShiftPressed)
                    return GetClosestChangesetOrLabelOnLeft(drawInfo, layout);

                return GetClosestLabelOnLeft(drawInfo, layout);
            }

            return null;
        }

        /// <summary>
        /// Gives a related object of a different kind: a changeset yields its label if one exists,
        /// else its branch; a branch yields its end changeset; a label yields the branch of its
        /// changeset.
        /// </summary>
        internal static ObjectDrawInfo GetAlternativeObject(
            ObjectDrawInfo drawInfo, BrExLayout layout)
        {
            if (drawInfo is ChangesetDrawInfo)
            {
                LabelDrawInfo changesetLabel = GetChangesetLabel(
                    (ChangesetDrawInfo)drawInfo, layout.LabelDraws);

                if (changesetLabel != null)
                    return changesetLabel;

                return ((ChangesetDrawInfo)drawInfo).Branch;
            }

            if (drawInfo is BranchDrawInfo)
                return ((BranchDrawInfo)drawInfo).EndChangeset;

            if (drawInfo is LabelDrawInfo)
                return ((LabelDrawInfo)drawInfo).Changeset.Branch;

            return null;
        }

        /// <summary>
        /// Resolves the branch holding the object and returns that branch's initial changeset.
        /// </summary>
        internal static ChangesetDrawInfo GetInitialChangeset(ObjectDrawInfo drawInfo)
        {
            if (drawInfo is ChangesetDrawInfo)
                return ((ChangesetDrawInfo)drawInfo).Branch.InitChangeset;

            if (drawInfo is BranchDrawInfo)
                return ((BranchDrawInfo)drawInfo).InitChangeset;

            if (drawInfo is LabelDrawInfo)
                return ((LabelDrawInfo)drawInfo).Changeset.Branch.InitChangeset;

            return null;
        }

        /// <summary>
        /// Same resolution as GetInitialChangeset, but returns the branch's end changeset.
        /// </summary>
        internal static ChangesetDrawInfo GetEndChangeset(ObjectDrawInfo drawInfo)
        {
            if (drawInfo is ChangesetDrawInfo)
                return ((ChangesetDrawInfo)drawInfo).Branch.EndChangeset;

            if (drawInfo is BranchDrawInfo)
                return ((BranchDrawInfo)drawInfo).EndChangeset;

            if (drawInfo is LabelDrawInfo)
                return ((LabelDrawInfo)drawInfo).Changeset.Branch.EndChangeset;

            return null;
        }

        /// <summary>
        /// When only relevant parents are displayed, RelevantParent is followed instead of Parent.
        /// </summary>
        static ObjectDrawInfo GetParentChangeset(
            ChangesetDrawInfo changesetDraw, bool displayOnlyRelevantParents)
        {
            if (!displayOnlyRelevantParents)
                return changesetDraw.Parent;

            return changesetDraw.RelevantParent;
        }

        static ObjectDrawInfo GetClosestChangesetOnTop(
            ObjectDrawInfo current, BrExLayout layout)
        {
            return GetClosestObjectOnTop(current, layout.ChangesetDraws);
        }

        static ObjectDrawInfo GetClosestBranchOnTop(
            BranchDrawInfo current, BrExLayout layout)
        {
            // Row 0 is the lowest row index, so nothing lies above it and the method returns null.
            if (current.Row - 1 < 0)
                return null;

            int targetRow = current.Row - 1;
            return GetClosestBranchOnRow(current, layout.BranchDraws, targetRow);
        }

        static ObjectDrawInfo GetClosestLabelOnTop(
            ObjectDrawInfo current, BrExLayout layout)
        {
            return GetClosestObjectOnTop(current, layout.LabelDraws);
        }

        /// <summary>
        /// Among the branches on targetRow other than current, returns the one whose top-left
        /// corner is nearest current's by squared distance, or null when the row has no other
        /// branch. For example, with current at (100, 40) and candidates at (90, 80) and (300, 80),
        /// the squared distances are 1700 and 41600, so the first candidate is chosen.
        /// </summary>
        static BranchDrawInfo GetClosestBranchOnRow(
            BranchDrawInfo current, 
            IEnumerable<BranchDrawInfo> drawBranchInfos, 
            int targetRow)
        {
            BranchDrawInfo closest = null;

            double minDistance = double.MaxValue;
            foreach (BranchDrawInfo drawBranchInfo in drawBranchInfos)
            {
                if (drawBranchInfo.Row != targetRow)
                    continue;

                if (drawBranchInfo == current)
                    continue;

                double distance = DistanceSquared(
                    drawBranchInfo.Bounds.X,
                    drawBranchInfo.Bounds.Y,
                    current.Bounds.X,
                    current.Bounds.Y);

                if (distance < minDistance)
                {
                    minDistance = distance;
                    closest = drawBranchInfo;
                }
            }

            return closest;
        }

        static ObjectDrawInfo GetClosestChangesetOnBottom(
            ObjectDrawInfo current, BrExLayout layout)
        {
            return GetClosestObjectOnBottom(current, layout.ChangesetDraws);
        }

        static ObjectDrawInfo GetClosestBranchOnBottom(
            BranchDrawInfo current, BrExLayout layout)
        {
            // Moving down a branch goes exactly one row lower, just as moving up goes exactly one
            // row higher.
            int targetRow = current.Row + 1;
            // A row past the last one simply holds no branches, so the scan then returns null.
            return GetClosestBranchOnRow(current, layout.BranchDraws, targetRow);
        }

        static ObjectDrawInfo GetClosestLabelOnBottom(
            ObjectDrawInfo current, BrExLayout layout)
        {
            return GetClosestObjectOnBottom(current, layout.LabelDraws);
        }

        static ObjectDrawInfo GetClosestChangesetOrLabelOnRight(
            ObjectDrawInfo current, BrExLayout layout)
        {
            // Merging both kinds into one list lets a single scan cross from a changeset to a
            // label on the same row and back.
            List<ObjectDrawInfo> changesetAndLabelDraws = new List<ObjectDrawInfo>();

            changesetAndLabelDraws.AddRange(layout.ChangesetDraws);
            changesetAndLabelDraws.AddRange(layout.LabelDraws);

            return GetClosestObjectOnRight(current, changesetAndLabelDraws);
        }

        static ObjectDrawInfo GetClosestBranchOnRight(
            ObjectDrawInfo current, BrExLayout layout)
        {
            return GetClosestObjectOnRight(current, layout.BranchDraws);
        }

        static ObjectDrawInfo GetClosestChangesetOnRight(
            ObjectDrawInfo current, BrExLayout layout)
        {
            return GetClosestObjectOnRight(current, layout.ChangesetDraws);
        }

        static ObjectDrawInfo GetClosestLabelOnRight(
            ObjectDrawInfo current, BrExLayout layout)
        {
            return GetClosestObjectOnRight(current, layout.LabelDraws);
        }

        static ObjectDrawInfo GetClosestChangesetOrLabelOnLeft(
            ObjectDrawInfo drawInfo, BrExLayout layout)
        {
            // Same merge as the rightward search, scanned leftward instead.
            List<ObjectDrawInfo> changesetAndLabelDraws = new List<ObjectDrawInfo>();

            changesetAndLabelDraws.AddRange(layout.ChangesetDraws);
            changesetAndLabelDraws.AddRange(layout.LabelDraws);

            return GetClosestObjectOnLeft(drawInfo, changesetAndLabelDraws);
        }

        static ObjectDrawInfo GetClosestChangesetOnLeft(
            ObjectDrawInfo current, BrExLayout layout)
        {
            return GetClosestObjectOnLeft(current, layout.ChangesetDraws);
        }

        static ObjectDrawInfo GetClosestBranchOnLeft(
            ObjectDrawInfo current, BrExLayout layout)
        {
            return GetClosestObjectOnLeft(current, layout.BranchDraws);
        }

        static ObjectDrawInfo GetClosestLabelOnLeft(
            ObjectDrawInfo current, BrExLayout layout)
        {
            return GetClosestObjectOnLeft(current, layout.LabelDraws);
        }

        /// <summary>
        /// Keeps only candidates whose Y is strictly smaller than current's, then takes the nearest
        /// by squared distance. A diagonal neighbour can therefore win over one straight above if
        /// it is closer.
        /// </summary>
        static ObjectDrawInfo GetClosestObjectOnTop(
            ObjectDrawInfo current, 
            IEnumerable<ObjectDrawInfo> drawInfos)
        {
            ObjectDrawInfo closest = null;

            double minDistance = double.MaxValue;
            foreach (ObjectDrawInfo drawInfo in drawInfos)
            {
                if (drawInfo == current)
                    continue;

                // Equal Y is skipped too, so objects on the same row are never treated as above.
                if (current.Bounds.Y <= drawInfo.Bounds.Y)
                    continue;

                double distance = DistanceSquared(
                    drawInfo.Bounds.X,
                    drawInfo.Bounds.Y,
                    current.Bounds.X,
                    current.Bounds.Y);

                if (distance < minDistance)
                {
                    closest = drawInfo;
                    minDistance = distance;
                }
            }

            return closest;
        }

        static ObjectDrawInfo GetClosestObjectOnBottom(
            ObjectDrawInfo current,
            IEnumerable<ObjectDrawInfo> drawInfos)
        {
            ObjectDrawInfo closest = null;

            double minDistance = double.MaxValue;
            foreach (ObjectDrawInfo drawInfo in drawInfos)
            {
                if (drawInfo == current)
                    continue;

                // Only a strictly larger Y counts as below; equal Y is excluded, as in the upward
                // scan.
                if (drawInfo.Bounds.Y <= current.Bounds.Y)
                    continue;

                double distance = DistanceSquared(
                    drawInfo.Bounds.X,
                    drawInfo.Bounds.Y,
                    current.Bounds.X,
                    current.Bounds.Y);

                if (distance < minDistance)
                {
                    closest = drawInfo;
                    minDistance = distance;
                }
            }

            return closest;
        }

        /// <summary>
        /// Candidates must share current's row and start at or right of current's left edge. The
        /// gap is measured from current's right edge to the candidate's left edge. For example, if
        /// current is at X 100 with width 20, its Right is 120; a candidate at X 150 scores 30, and
        /// one at X 130 scores 10 and wins.
        /// </summary>
        static ObjectDrawInfo GetClosestObjectOnRight(
            ObjectDrawInfo current,
            IEnumerable<ObjectDrawInfo> drawInfos)
        {
            ObjectDrawInfo closest = null;

            double minDistance = int.MaxValue;
            foreach (ObjectDrawInfo drawInfo in drawInfos)
            {
                if (drawInfo == current)
                    continue;

                if (!AreOnSameRow(drawInfo, current))
                    continue;

                if (drawInfo.Bounds.X < current.Bounds.X)
                    continue;

                // A candidate that starts before current's right edge gets a negative gap, which
                // ranks it ahead of candidates that start after that edge.
                double distance = drawInfo.Bounds.X - current.Bounds.Right;

                if (distance < minDistance)
                {
                    closest = drawInfo;
                    minDistance = distance;
                }
            }

            return closest;
        }

        /// <summary>
        /// Candidates must share current's row and start strictly left of current's left edge.
        /// Unlike the rightward scan, the gap compares left edges, so a candidate at X 60 scores 40
        /// against current at X 100.
        /// </summary>
        static ObjectDrawInfo GetClosestObjectOnLeft(
            ObjectDrawInfo current,
            IEnumerable<ObjectDrawInfo> drawInfos)
        {
            ObjectDrawInfo closest = null;

            double minDistance = double.MaxValue;
            foreach (ObjectDrawInfo drawInfo in drawInfos)
            {
                if (drawInfo == current)
                    continue;

                if (!AreOnSameRow(drawInfo, current))
                    continue;

                if (drawInfo.Bounds.X >= current.Bounds.X)
                    continue;

                double distance = current.Bounds.X - drawInfo.Bounds.X;

                if (distance < minDistance)
                {
                    closest = drawInfo;
                    minDistance = distance;
                }
            }

            return closest;
        }

        /// <summary>
        /// Matches a label draw by the Guid of the changeset it is attached to and returns the
        /// first match, or null.
        /// </summary>
        static LabelDrawInfo GetChangesetLabel(
            ChangesetDrawInfo changeset, IEnumerable<LabelDrawInfo> labels)
        {
            foreach (LabelDrawInfo label in labels)
            {
                if (changeset.Guid == label.Changeset.Guid)
                    return label;
            }

            return null;
        }

        static ChangesetDrawInfo GetHomeChangeset(List<ChangesetDrawInfo> changesets)
        {
            foreach (ChangesetDrawInfo changeset in changesets)
            {
                if (changeset.IsWorkspaceChangeset)
                    return changeset;
            }

            return null;
        }

        static BranchDrawInfo GetHomeBranch(List<BranchDrawInfo> branches)
        {
            foreach (BranchDrawInfo branch in branches)
            {
                if (branch.IsWorkspaceBranch)
                    return branch;
            }

            return null;
        }

        /// <summary>
        /// Objects of the same draw type count as being on one row only when their Y values are
        /// equal. The float.Epsilon threshold admits only an exact match for the integer
        /// coordinates Bounds holds.
        /// </summary>
        static bool AreOnSameRow(ObjectDrawInfo draw1, ObjectDrawInfo draw2)
        {
            if (!draw1.GetType().Equals(draw2.GetType()))
                return AreOnSameRowDifferentType(draw1, draw2);

            return System.Math.Abs(draw1.Bounds.Y - draw2.Bounds.Y) < float.Epsilon;
        }

        /// <summary>
        /// Objects of different types count as being on one row when one's vertical span contains
        /// the other's. For example, a changeset spanning 10 to 30 and a label spanning 15 to 25
        /// match, while spans 10 to 30 and 20 to 40 only overlap and do not.
        /// </summary>
        static bool AreOnSameRowDifferentType(ObjectDrawInfo draw1, ObjectDrawInfo draw2)
        {
            int draw1Top = draw1.Bounds.Top;
            int draw2Top = draw2.Bounds.Top;

            int draw1Bottom = draw1.Bounds.Bottom;
            int draw2Bottom = draw2.Bounds.Bottom;

            return (draw1Top <= draw2Top && draw1Bottom >= draw2Bottom)
                || (draw2Top <= draw1Top && draw2Bottom >= draw1Bottom);
        }

        /// <summary>
        /// Skips the square root because callers only compare distances; for (0, 0) and (3, 4) it
        /// returns 25.
        /// </summary>
        static double DistanceSquared(double x1, double y1, double x2, double y2)
        {
            double changesetDifferenceX = x2 - x1;
            double changesetDifferenceY = y2 - y1;

            return System.Math.Pow(changesetDifferenceX, 2)
                 + System.Math.Pow(changesetDifferenceY, 2);
        }

        /// <summary>
        /// True only when changeset1 has a strictly larger Column than changeset2.
        /// </summary>
        static bool IsNewest(ChangesetDrawInfo changeset1, ChangesetDrawInfo changeset2)
        {
            return changeset1.Column > changeset2.Column;
        }
    }
}
