// Stand-in for the GUI library's merge requests menu operations, as flags, and the rule that picks them from the selection.
using System;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.MergeRequests
{
    [Flags]
    public enum CodeReviewMenuOperations
    {
        None = 0,
        Open = 1,
        Switch = 2,
        Delete = 4
    }

    public static class CodeReviewMenuUpdater
    {
        public static CodeReviewMenuOperations GetAvailableMenuOperations(
            int selectedCount, ObjectType? targetType)
        {
            if (selectedCount != 1)
                return CodeReviewMenuOperations.None;

            CodeReviewMenuOperations result =
                CodeReviewMenuOperations.Open | CodeReviewMenuOperations.Delete;

            if (targetType == ObjectType.Branch)
                result |= CodeReviewMenuOperations.Switch;

            return result;
        }
    }
}
