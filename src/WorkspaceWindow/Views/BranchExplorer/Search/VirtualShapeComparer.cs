/*
 * Orders search results: branches come before changesets and labels, and among branches /main
 * comes first, then shallower paths before deeper ones. Ties between branches, and every pair of
 * non-branch shapes, are ordered left to right by X position. A branch uses the X of its end
 * changeset when it has one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.BaseCommands.BranchExplorer;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Search
{
    internal class VirtualShapeComparer : IComparer<VirtualShape>
    {
        const char BRANCH_SEPARATOR = '/';
        const string MAIN_BRANCH_CAPTION = "/main";

        public int Compare(VirtualShape x, VirtualShape y)
        {
            if (x == null && y == null)
                return 0;

            if (x == null || y == null)
                return 1;

            if (x.ShapeType != y.ShapeType)
                return CompareDifferentShapes(x, y);

            if (x.ShapeType == ShapeType.Branch)
                return CompareBranchShapes(x, y);

            return GetUsableXPosition(x).CompareTo(GetUsableXPosition(y));
        }

        static int CompareDifferentShapes(VirtualShape shape1, VirtualShape shape2)
        {
            if (shape1.ShapeType == ShapeType.Branch)
                return -1;

            if (shape2.ShapeType == ShapeType.Branch)
                return 1;

            return GetUsableXPosition(shape1).CompareTo(GetUsableXPosition(shape2));
        }

        static int CompareBranchShapes(VirtualShape shape1, VirtualShape shape2)
        {
            BranchDrawInfo branchDrawInfo1 = (BranchDrawInfo)shape1.DrawInfo;
            BranchDrawInfo branchDrawInfo2 = (BranchDrawInfo)shape2.DrawInfo;

            // /main is recognised by an exact, case-sensitive caption comparison and sorts ahead
            // of every other branch.
            if (IsMainBranch(branchDrawInfo1))
                return -1;

            if (IsMainBranch(branchDrawInfo2))
                return 1;

            // The level is the number of '/' in the caption, so "/main/task" (2) sorts before
            // "/main/task/fix" (3).
            int branch1Level = GetHierarchyLevelFromCaption(branchDrawInfo1);
            int branch2Level = GetHierarchyLevelFromCaption(branchDrawInfo2);

            if (branch1Level < branch2Level)
                return -1;

            if (branch1Level > branch2Level)
                return 1;

            return GetUsableXPosition(shape1).CompareTo(GetUsableXPosition(shape2));
        }

        /// <summary>
        /// A branch falls back to its own bounds X only when it has no end changeset.
        /// </summary>
        static double GetUsableXPosition(VirtualShape shape)
        {
            if (shape.ShapeType != ShapeType.Branch)
                return shape.Bounds.X;

            BranchDrawInfo branchDrawInfo = (BranchDrawInfo)shape.DrawInfo;

            if (branchDrawInfo.EndChangeset == null)
                return shape.Bounds.X;

            return branchDrawInfo.EndChangeset.Bounds.X;
        }

        static int GetHierarchyLevelFromCaption(BranchDrawInfo branchDrawInfo)
        {
            return branchDrawInfo.Caption.Count(f => f == BRANCH_SEPARATOR);
        }

        static bool IsMainBranch(BranchDrawInfo branchDrawInfo)
        {
            return branchDrawInfo.Caption.Equals(MAIN_BRANCH_CAPTION);
        }
    }
}
