/*
 * Builds the text shown for a merge link in the branch explorer from a LinkDrawInfo. The title
 * names the kind of merge, with a prefix when the merge is pending, and the body gives the source
 * and the destination. GetCaptionForLink fills Title and Body once, and Caption joins them with a
 * newline each time it is read. Every piece comes from a PlasticLocalization template filled with
 * changeset and branch captions.
 */
using System;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.CM.Common;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Text
{
    internal class MergeLinkCaption
    {
        public string Title { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Computed on every read and not stored, so setting Title or Body later changes it. A null
        /// part adds nothing, because string concatenation treats null as empty.
        /// </summary>
        public string Caption
        {
            get
            {
                return Title + Environment.NewLine + Body;
            }
        }

        internal static MergeLinkCaption GetCaptionForLink(LinkDrawInfo link)
        {
            return new MergeLinkCaption()
            {
                Title = GetTitle(link),
                Body = GetBody(link)
            };
        }

        /// <summary>
        /// For a pending CherryPick, the prefix text and the CherryPick type text are joined into
        /// one string. That string then fills placeholder {0} of the title template.
        /// </summary>
        static string GetTitle(LinkDrawInfo link)
        {
            string mergeType = string.Empty;

            // The pending prefix is joined straight onto the type text with no separator.
            // Merge adds empty text, so a pending standard merge shows only the prefix.
            if (link.Pending)
                mergeType += PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchExplorerMergePendingTitlePrefix);

            mergeType += GetMergeTypeLocalizedString(link.MergeType);

            return string.Format(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchExplorerMergeTitle),
                mergeType);
        }

        /// <summary>
        /// The newline is passed as an argument so the template decides where the break falls
        /// between the source and destination text.
        /// </summary>
        static string GetBody(LinkDrawInfo link)
        {
            return string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchExplorerMergeBody),
                GetMergeSourceInfo(link),
                Environment.NewLine,
                GetMergeDestinationInfo(link));
        }

        /// <summary>
        /// Both cherry-pick types show a changeset range. If the interval or either end is missing,
        /// they get fixed unknown-range text instead. Every other type reads SourceChangeset and
        /// its Branch without a null check.
        /// </summary>
        static string GetMergeSourceInfo(LinkDrawInfo link)
        {
            if (link.MergeType == MergeType.IntervalCherryPick ||
                link.MergeType == MergeType.CherryPick)
            {
                if (link.MergeInterval != null &&
                    link.MergeInterval.InitialChangeset != null &&
                    link.MergeInterval.FinalChangeset != null)
                {
                    return string.Format(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.BranchExplorerMergeIntervalFrom),
                        link.MergeInterval.InitialChangeset.Caption,
                        link.MergeInterval.FinalChangeset.Caption);
                }

                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchExplorerMergeIntervalFromUnknown);
            }

            return string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchExplorerMergeFrom),
                link.SourceChangeset.Caption,
                link.SourceChangeset.Branch.Caption);
        }

        /// <summary>
        /// A pending link gets only the fixed destination text, with no changeset or branch.
        /// Otherwise the destination changeset and branch fill the same template used for the
        /// source line.
        /// </summary>
        static string GetMergeDestinationInfo(LinkDrawInfo link)
        {
            if (link.Pending)
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.BranchExplorerMergeTo);

            return string.Format(
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchExplorerMergeFrom),
                link.DestinationChangeset.Caption,
                GetDestinationBranchCaption(link));
        }

        /// <summary>
        /// Merge and any type not listed give an empty string.
        /// </summary>
        static string GetMergeTypeLocalizedString(MergeType mergeType)
        {
            switch (mergeType)
            {
                case MergeType.Merge:
                    break;
                case MergeType.SubtractiveCherryPick:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.BranchExplorerMergeTitleExternalMerge);
                case MergeType.SubtractiveIntervalCherryPick:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.BranchExplorerMergeTitleMixedMerge);
                case MergeType.CherryPick:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.BranchExplorerMergeTitleIntervalMerge);
                case MergeType.IntervalCherryPick:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.BranchExplorerMergeTitleConsecutiveMerge);
            }
            return string.Empty;
        }

        /// <summary>
        /// Gives an empty string when the destination changeset or its branch is missing, so that
        /// slot of the template is left blank.
        /// </summary>
        static string GetDestinationBranchCaption(LinkDrawInfo link)
        {
            if (link.DestinationChangeset != null &&
                link.DestinationChangeset.Branch != null)
                return link.DestinationChangeset.Branch.Caption;

            return string.Empty;
        }
    }
}
