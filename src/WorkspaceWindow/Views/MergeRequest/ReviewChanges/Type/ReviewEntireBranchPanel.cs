/*
 * Shows the properties of the reviewed branch and owns an ExploreEntireBranch that refreshes and
 * shows the diffs of the whole branch. The constructor builds branch metadata, seeds the explorer
 * with that metadata and no diffs or branch resolver, builds the properties panel, and then shows
 * the metadata in it. That order matters, because SetMetadata uses mPropertiesPanel, which
 * BuildComponents assigns. Refresh and ShowDiffs only forward to the explorer, and Dispose
 * forwards to the properties panel.
 */
using System;

using Codice.CM.Common;
using Codice.Utils;

using Avalonia.Controls;

using AppUiFramework.Theme;

using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.Properties;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;
using PlasticGui;
using PlasticGui.Diff;
using static PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Navigate;
using PlasticGui.WorkspaceWindow.MergeRequest.ReviewChanges.Type;
using PlasticGui.WorkspaceWindow.Diff.Type;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.ReviewChanges.Type
{
    internal class ReviewEntireBranchPanel : Panel
    {
        internal PropertiesPanel PropertiesPanel
        {
            get { return mPropertiesPanel; }
        }

        internal ReviewEntireBranchPanel(
            RepositorySpec repSpec,
            BranchInfo reviewedBranch,
            IShowDiffs showDiffs,
            PlasticGui.Diff.IGetDifferences getDifferences,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow)
        {
            // The same metadata object seeds the explorer and is shown in the properties panel at
            // the end of the constructor.
            DiffViewObjectMetadata metadata = ShowBranchDiffsDataCalculator
                .BuildMetadata(repSpec, reviewedBranch, string.Empty);

            // The explorer starts with Diffs and BranchResolver set to null; loading diffs is left
            // to Refresh.
            mExploreEntireBranch = new ExploreEntireBranch(
                repSpec,
                new ShowDiffsData { Metadata = metadata, Diffs = null, BranchResolver = null },
                showDiffs,
                ShowBranchDiffsDataCalculator.BuildForUnix(getDifferences));

            BuildComponents( 
                repSpec,
                launchDiffs,
                workspaceWindow); 

            SetMetadata(metadata);
        }

        internal void Dispose()
        {
            mPropertiesPanel.Dispose();
        }

        /// <summary>
        /// Only the metadata's RepObject is shown. The explorer is not updated here.
        /// </summary>
        internal void SetMetadata(DiffViewObjectMetadata metadata)
        {
            mPropertiesPanel.UpdateSelectedObject(metadata.RepObject);
        }

        /// <summary>
        /// The bool showDiffs here is a flag, not the IShowDiffs passed to the constructor. It is
        /// forwarded to the explorer as is.
        /// </summary>
        internal void Refresh(
            DiffViewEntryDescriptor selectedItem,
            bool showDiffs,
            Action beforeCalculateBranchDiffs,
            Action afterCalculateBranchDiffs)
        {
            mExploreEntireBranch.Refresh(
                selectedItem,
                showDiffs,
                beforeCalculateBranchDiffs,
                afterCalculateBranchDiffs);
        }

        /// <summary>
        /// Shows diffs the explorer has already loaded, optionally selecting an item, then calls
        /// afterUpdateDiffs.
        /// </summary>
        internal void ShowDiffs(
            bool selectItem,
            Action afterUpdateDiffs)
        {
            mExploreEntireBranch.ShowLoadedDiffs(selectItem, afterUpdateDiffs);
        }

        void BuildComponents( 
            RepositorySpec repSpec,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            IWorkspaceWindow workspaceWindow)
        {
            Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.Branches_SemiExpanded_BackgroundSelectedNode);

            mPropertiesPanel = new PropertiesPanel(
                repSpec,
                launchDiffs,
                workspaceWindow,
                bIsObjectLinkClickable: true,
                bFillCommentArea: true); 

            Children.Add(mPropertiesPanel); 
        }

        /// <summary>
        /// Not readonly, because BuildComponents assigns it directly instead of through an out
        /// parameter.
        /// </summary>
        PropertiesPanel mPropertiesPanel;

        readonly ExploreEntireBranch mExploreEntireBranch;
    }
}
