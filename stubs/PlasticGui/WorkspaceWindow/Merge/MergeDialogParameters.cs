// Stands in for the GUI library's merge request parameters: the merge's type, options, strategy and the ancestor given by hand.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class MergeDialogParameters
    {
        public RepositorySpec RepSpec { get; private set; }
        public EnumMergeType MergeType { get; private set; }
        public MergeDialogOptions Options { get; set; }
        public MergeStrategy Strategy { get; set; }
        public ChangesetSpec AncestorSpec { get; set; }

        public MergeDialogParameters(RepositorySpec repSpec, EnumMergeType mergeType)
        {
            RepSpec = repSpec;
            MergeType = mergeType;
            Options = new MergeDialogOptions();
            Strategy = MergeStrategy.Recursive;
        }

        /// <summary>
        /// Only a plain merge chooses its contributors and its ancestor; the others merge both
        /// from the ancestor their kind defines.
        /// </summary>
        public bool CherryPicking
        {
            get
            {
                return MergeType == EnumMergeType.ChangesetCherryPick ||
                    MergeType == EnumMergeType.IntervalCherryPick;
            }
        }

        /// <summary>
        /// Only merge tracking, the ancestor and the strategy change what a merge calculates.
        /// </summary>
        public static bool AreParametersChanged(
            bool previousIgnoreMergeTracking,
            ChangesetSpec previousAncestor,
            bool bIsPreviousManualStrategy,
            MergeDialogParameters parameters)
        {
            return previousIgnoreMergeTracking != parameters.Options.IgnoreMergeTracking ||
                GetChangesetNumber(previousAncestor) != GetChangesetNumber(parameters.AncestorSpec) ||
                bIsPreviousManualStrategy != (parameters.Strategy == MergeStrategy.Merge);
        }

        static long GetChangesetNumber(ChangesetSpec spec)
        {
            return spec == null ? -1 : spec.csNumber;
        }

        public bool IsRegularMerge()
        {
            return MergeType == EnumMergeType.Merge;
        }

        public void SaveParameters(
            bool mergeBoth,
            bool mergeFromDestination,
            bool mergeFromSource,
            bool ignoreMergeTracking,
            bool onlyOne,
            bool automaticAncestor)
        {
            if (Options == null)
                Options = new MergeDialogOptions();

            Options.Contributor = mergeBoth ? MergeContributorType.Both :
                mergeFromDestination ? MergeContributorType.Destination :
                MergeContributorType.Source;
            Options.IgnoreMergeTracking = ignoreMergeTracking;
            Options.ResolutionType = onlyOne ?
                MergeResolutionType.FindingConflicts : MergeResolutionType.Forced;

            Strategy = automaticAncestor ? MergeStrategy.Recursive : MergeStrategy.UBaseMerge;
            if (automaticAncestor)
                AncestorSpec = null;
        }
    }
}
