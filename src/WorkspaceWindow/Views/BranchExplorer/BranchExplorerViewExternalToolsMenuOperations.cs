/*
 * Supplies the branch explorer's external-tools menu with the workspace, the kinds of objects
 * currently selected, and a way to run a chosen tool over that selection. Launching resolves the
 * selected repository objects through a thread waiter while progress is shown. Once that finishes,
 * it hides progress and runs the tool once per resolved object, passing the repository spec and
 * workspace path. UpdateRepositorySpec can replace the spec, and a launch uses whichever spec is
 * held when the tool actually runs.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using Codice.Client.Common.Threading;
using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.ExternalTools;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    internal class BranchExplorerViewExternalToolsMenuOperations : IExternalToolsMenuOperations
    {
        internal BranchExplorerViewExternalToolsMenuOperations(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            BranchExplorerSelection selection,
            ISelectionResolver selectionResolver,
            IProgressControls progressControls)
        {
            mWkInfo = wkInfo;
            mRepSpec = repSpec;
            mSelectionHandler = selection;
            mSelectionResolver = selectionResolver;
            mProgressControls = progressControls;
        }

        internal interface ISelectionResolver
        {
            List<RepObjectInfo> ResolveSelectedObjects();
        }

        public void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        /// <summary>
        /// Progress is hidden first in the completion callback, so it is cleared on both success
        /// and failure; if resolving threw, the exception is displayed and no tool is launched.
        /// </summary>
        void IExternalToolsMenuOperations.LaunchExternalTool(ExternalTool tool)
        {
            // The first delegate writes this variable and the second reads it, so it is declared
            // outside both.
            List<RepObjectInfo> selectedObjects = null;

            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.AddingExternalToolProgressMessage));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                () => { selectedObjects = ResolveAllSelectedObjects(); },
                () =>
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    LaunchExternalToolOnSelection(tool, selectedObjects);
                });
        }

        WorkspaceInfo IExternalToolsMenuOperations.GetWorkspaceInfo()
        {
            return mWkInfo;
        }

        ExternalTool.ExternalToolTarget IExternalToolsMenuOperations.GetExternalToolTarget()
        {
            // Flags accumulate: a selection holding branches and labels yields Branches | Labels,
            // and an empty selection yields 0.
            ExternalTool.ExternalToolTarget result = 0;
            if (mSelectionHandler.HasSelectedBranches())
                result |= ExternalTool.ExternalToolTarget.Branches;

            if (mSelectionHandler.HasSelectedChangesets())
                result |= ExternalTool.ExternalToolTarget.Changesets;

            if (mSelectionHandler.HasSelectedLabels())
                result |= ExternalTool.ExternalToolTarget.Labels;

            return result;
        }

        List<RepObjectInfo> ResolveAllSelectedObjects()
        {
            return mSelectionResolver.ResolveSelectedObjects();
        }

        void LaunchExternalToolOnSelection(ExternalTool tool, List<RepObjectInfo> selection)
        {
            // Stops at the first object for which Run returns false, so later objects are skipped;
            // an empty list launches nothing.
            foreach (RepObjectInfo item in selection)
            {
                if (!LaunchExternalToolOperation.Run(
                        tool,
                        ExternalToolsObjectNameBuilder.GetObjectName(item),
                        mRepSpec.ToString(),
                        mWkInfo.ClientPath))
                {
                    return;
                }
            }
        }

        readonly WorkspaceInfo mWkInfo;
        /// <summary>
        /// Not readonly because UpdateRepositorySpec replaces it.
        /// </summary>
        RepositorySpec mRepSpec;
        readonly BranchExplorerSelection mSelectionHandler;
        readonly ISelectionResolver mSelectionResolver;
        readonly IProgressControls mProgressControls;
    }
}
