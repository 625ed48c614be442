/*
 * Decides whether a shape's text contains a search pattern, ignoring case, and whether the text
 * equals the pattern exactly. Branches are matched on their short name unless full branch names
 * are displayed. Other shapes use their caption, and a changeset whose caption does not match is
 * tried again on its GUID string.
 */
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using System;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Search
{
    internal static class SearchMatch
    {
        internal static bool Matches(
            string pattern,
            CaptionedObjectDrawInfo drawInfo,
            DisplayOptions displayOptions,
            out bool isExact)
        {
            if (drawInfo is BranchDrawInfo &&
                !displayOptions.DisplayFullBranchNames)
            {
                return Matches(
                    pattern,
                    ((BrExBranch)drawInfo.Tag).Name,
                    out isExact);
            }

            if (Matches(pattern, drawInfo.Caption, out isExact))
                return true;

            if (drawInfo is ChangesetDrawInfo)
                return Matches(
                    pattern,
                    drawInfo.Guid.ToString(),
                    out isExact);

            return false;
        }

        /// <summary>
        /// Exact means the whole text equals the pattern, ignoring case; "MAIN" is found in "/main"
        /// but is not exact, while it is exact against the short name "main".
        /// </summary>
        static bool Matches(string pattern, string caption, out bool isExact)
        {
            int nMatchIdx = caption.IndexOf(pattern,
                StringComparison.InvariantCultureIgnoreCase);

            if (nMatchIdx == -1)
            {
                isExact = false;
                return false;
            }

            isExact = caption.Equals(
                pattern, StringComparison.InvariantCultureIgnoreCase);

            return true;
        }
    }
}
