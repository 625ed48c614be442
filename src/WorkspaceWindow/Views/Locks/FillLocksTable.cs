using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Locks;

namespace PlasticAvalonia.WorkspaceWindow.Views.Locks
{
    /// <summary>
    /// Loads the locks of a repository off the UI thread, then fills the list and tells the view
    /// which panel to show: the list, the empty state or the error.
    /// </summary>
    internal class FillLocksTable
    {
        internal interface IShowContentView
        {
            void ShowContentPanel();
            void ShowEmptyStatePanel(string explanationText);
            void ShowErrorPanel(string errorText);
        }

        internal FillLocksTable(IShowContentView showContentView, IGetFilter getFilter)
        {
            mShowContentView = showContentView;
            mGetFilter = getFilter;
        }

        internal void FillTable(
            RepositorySpec repSpec, LocksList locksList, IProgressControls progressControls)
        {
            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.LoadingMessage));

            List<LockInfo> locks = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    locks = LockOperations.GetLocks(repSpec);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        mShowContentView.ShowErrorPanel(waiter.Exception.Message);
                        return;
                    }

                    locksList.Fill(locks, mGetFilter.Get());
                });
        }

        /// <summary>
        /// Called by the list each time its rows change (filled or filtered).
        /// </summary>
        internal void ShowContentOrEmptyStatePanel(IEnumerable<LockInfo> shownLocks)
        {
            if (shownLocks.Any())
            {
                mShowContentView.ShowContentPanel();
                return;
            }

            mShowContentView.ShowEmptyStatePanel(PlasticLocalization.GetString(
                mGetFilter.Get().IsEmpty ?
                    PlasticLocalization.Name.NoLocksFound :
                    PlasticLocalization.Name.FilterEmptyStateWarning));
        }

        readonly IShowContentView mShowContentView;
        readonly IGetFilter mGetFilter;
    }
}
