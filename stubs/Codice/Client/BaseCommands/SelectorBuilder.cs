// Stand-in for the client library's workspace selectors: what a workspace loads, written as the
// spec of a branch ("br:/main/task") or of a changeset ("cs:12").
using System;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands
{
    // The workspace keeps the new selector and loads what it names at once.
    public enum SetSelectorFlags
    {
        StoreAndApply
    }

    public abstract class SwitchToSelectorEntry
    {
        public RepositoryInfo RepInfo { get; private set; }
        public string BranchName { get; private set; }

        protected SwitchToSelectorEntry(RepositoryInfo repInfo, string branchName)
        {
            RepInfo = repInfo;
            BranchName = branchName;
        }
    }

    public class SwitchToBranchSelectorEntry : SwitchToSelectorEntry
    {
        public SwitchToBranchSelectorEntry(RepositoryInfo repInfo, string branchName)
            : base(repInfo, branchName)
        {
        }
    }

    public class SwitchToChangesetSelectorEntry : SwitchToSelectorEntry
    {
        public string Changeset { get; private set; }

        public SwitchToChangesetSelectorEntry(RepositoryInfo repInfo, string branchName, string changeset)
            : base(repInfo, branchName)
        {
            Changeset = changeset;
        }
    }

    public static class SelectorBuilder
    {
        /// <summary>
        /// RepInfo is never read, so the selector names no repository, and a changeset entry's
        /// BranchName is dropped as well; the client library's selectors also name the repository
        /// they load from.
        /// </summary>
        public static string GetSelectorFromSwitchEntry(SwitchToSelectorEntry entry)
        {
            SwitchToChangesetSelectorEntry changesetEntry = entry as SwitchToChangesetSelectorEntry;

            if (changesetEntry != null)
                return CHANGESET_PREFIX + changesetEntry.Changeset;

            return BRANCH_PREFIX + entry.BranchName;
        }

        public static bool IsChangesetSelector(string selector, out long changesetId)
        {
            changesetId = -1;
            return selector.StartsWith(CHANGESET_PREFIX, StringComparison.Ordinal) &&
                long.TryParse(selector.Substring(CHANGESET_PREFIX.Length), out changesetId);
        }

        public static bool IsBranchSelector(string selector, out string branchName)
        {
            branchName = selector.StartsWith(BRANCH_PREFIX, StringComparison.Ordinal) ?
                selector.Substring(BRANCH_PREFIX.Length) : null;
            return branchName != null;
        }

        const string BRANCH_PREFIX = "br:";
        const string CHANGESET_PREFIX = "cs:";
    }
}
