/*
 * Presents an entire-branch review. A properties panel shows the branch metadata, and an
 * ExploreEntireBranch loads and shows branch diffs on request. The metadata is built once in the
 * constructor and used by both. Refresh and ShowDiffs pass straight through to ExploreEntireBranch
 * along with their callbacks.
 */
using AppUiFramework.Controls;
using AppUiFramework.Theme;

using PlasticGui.Diff;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.ReviewChanges.Type;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Type
{
    internal class ReviewEntireBranchPanel : Avalonia.Controls.Panel
    {
        internal ReviewEntireBranchPanel(
            RepositorySpec repSpec,
            BranchInfo reviewedBranch,
            IShowDiffs showDiffs,
            IGetDifferences getDifferences)
        {
            // Built with an empty string as the third argument. The same metadata goes into
            // ShowDiffsData and into the properties panel.
            DiffViewObjectMetadata metadata =
                ShowBranchDiffsDataCalculator.BuildMetadata(
                    repSpec, reviewedBranch, string.Empty);

            mExploreEntireBranch = new ExploreEntireBranch(
                repSpec,
                new ShowDiffsData
                {
                    Metadata = metadata,
                    Diffs = null,
                    BranchResolver = null
                },
                showDiffs,
                ShowBranchDiffsDataCalculator.BuildForUnix(getDifferences));

            // BuildComponents must come before SetMetadata, which writes into mPropertiesPanel.
            BuildComponents();
            SetMetadata(metadata);
        }

        /// <summary>
        /// Can be called again later to replace the metadata shown.
        /// </summary>
        internal void SetMetadata(DiffViewObjectMetadata metadata)
        {
            mPropertiesPanel.SetMetadata(metadata);
        }

        internal void Refresh(
            DiffViewEntryDescriptor selectedItem,
            bool showDiffs,
            System.Action beforeCalculateBranchDiffs,
            System.Action afterCalculateBranchDiffs)
        {
            mExploreEntireBranch.Refresh(
                selectedItem, showDiffs,
                beforeCalculateBranchDiffs,
                afterCalculateBranchDiffs);
        }

        internal void ShowDiffs(
            bool selectItem,
            System.Action afterUpdateDiffs)
        {
            mExploreEntireBranch.ShowLoadedDiffs(selectItem, afterUpdateDiffs);
        }

        void BuildComponents()
        {
            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.EntireBranchReviewBackground);
            mPropertiesPanel = new PropertiesPanel();
            Children.Add(mPropertiesPanel);
        }

        PropertiesPanel mPropertiesPanel;
        readonly ExploreEntireBranch mExploreEntireBranch;
    }
}
