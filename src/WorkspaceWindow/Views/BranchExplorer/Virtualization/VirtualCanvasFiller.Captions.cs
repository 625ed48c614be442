/*
 * Fills the canvas for a workspace view. Branch captions are built here with the workspace,
 * repository, task loader and merge request loader and launcher. Everything else goes through the
 * shared Fill, along with the comment and user name resolvers.
 */
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.Configuration;
using PlasticGui.WorkspaceWindow.MergeRequest;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    internal static partial class VirtualCanvasFiller
    {
        internal static void FillVirtualCanvas(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            VirtualCanvas canvas,
            BrExLayout layout,
            WorkspaceUIConfiguration config,
            ColorProvider colorProvider,
            AsyncTaskLoader taskLoader,
            AsyncChangesetCommentResolver commentResolver,
            AsyncUserNameResolver userNameResolver,
            AsyncMergeRequestLoader mergeRequestLoader,
            MergeRequestWindowLauncher mergeRequestWindowLauncher)
        {
            // The lambda captures the workspace and loaders, so each BranchCaptionShape is only
            // created when the canvas realizes that caption.
            Fill(canvas, layout, config, colorProvider,
                shape => new BranchCaptionShape(
                    wkInfo, repSpec, shape, taskLoader,
                    mergeRequestLoader, mergeRequestWindowLauncher),
                commentResolver, userNameResolver);
        }
    }
}
