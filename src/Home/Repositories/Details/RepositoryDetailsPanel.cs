using System;

using Codice.CM.Common;

using PlasticGui;

namespace PlasticAvalonia.Home.Repositories.Details
{
    /// <summary>
    /// Details of a repository shown from home. The views it opens on a repository are kept up to
    /// date through the workspace window that has a workspace on it.
    /// </summary>
    internal static class RepositoryDetailsPanel
    {
        internal interface IWorkspaceRefreshableView
        {
            void RegisterViewForRepository(
                RepositorySpec repSpec, ViewType viewType,
                IRefreshableView refreshableView, IDisposable disposable);

            void UnregisterViewForRepository(
                RepositorySpec repSpec, ViewType viewType,
                IRefreshableView refreshableView, IDisposable disposable);

            IRefreshView GetRefreshViewForRepository(RepositorySpec repSpec);
        }
    }
}
