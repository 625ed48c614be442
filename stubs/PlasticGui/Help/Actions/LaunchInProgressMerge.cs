// Stands in for the GUI library's help action that opens the merge view again for the merge
// still pending in the workspace.
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow;
using StandInServer;

namespace PlasticGui.Help.Actions
{
    public static class LaunchInProgressMerge
    {
        public static void Run(
            WorkspaceInfo wkInfo, IPlasticAPI api, IMergeViewLauncher mergeViewLauncher)
        {
            MergeInProgress.LinkInfo linkInfo = MergeInProgress.GetLinkInfo(wkInfo, api);

            if (linkInfo.Link == null)
                return;

            ChangesetInfo source = api.GetChangesetInfoFromId(
                linkInfo.RepSpec, linkInfo.Link.SourceChangesetId);

            mergeViewLauncher.MergeFrom(
                linkInfo.RepSpec, source, GetMergeType(linkInfo.Link.MergeType), false);
        }

        static EnumMergeType GetMergeType(string linkType)
        {
            if (linkType == Merges.CHERRYPICK_LINK)
                return EnumMergeType.ChangesetCherryPick;

            if (linkType == Merges.SUBTRACTIVE_LINK)
                return EnumMergeType.ChangesetSubtractive;

            return EnumMergeType.Merge;
        }
    }
}
