// Stand-in for the GUI library's Git sync runner: runs the sync on the thread pool and shows
// its phases (pull, push, update of the Git repository) in the workspace window's progress panel.
using Avalonia.Threading;

using Codice.Client.BaseCommands.Sync;
using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.Replication.GitSync
{
    public static class SyncWithProgress
    {
        public static void Run(
            IWorkspaceWindow window,
            IProgressOperation progressOperation,
            GitSyncData data)
        {
            Run(window, progressOperation, null, null, data);
        }

        /// <summary>
        /// The changesets pulled from Git can be incoming changes of the workspace, so the
        /// updaters given check again once the sync ends.
        /// </summary>
        public static void Run(
            IWorkspaceWindow window,
            IProgressOperation progressOperation,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            GitSyncData data)
        {
            double[] phases = new double[3];
            GitSyncResult result = null;

            window.ShowProgress(progressOperation);
            window.RefreshProgress(BuildProgress(phases, "Synchronizing with " + data.GitUrl));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    result = Codice.Client.BaseCommands.Sync.GitSync.Sync(
                        data.RepositoryInfo.GetRepSpec(),
                        data.GitUrl,
                        (phase, percent) =>
                        {
                            double[] values = (double[])phases.Clone();
                            values[phase] = percent;
                            for (int i = 0; i < phase; i++)
                                values[i] = 100;
                            phases = values;

                            Dispatcher.UIThread.Post(() => window.RefreshProgress(
                                BuildProgress(values, PHASE_TEXTS[phase])));
                        });
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        ProgressData error = BuildProgress(phases, waiter.Exception.Message);
                        error.HasExceptionOccurred = true;
                        error.IsRetryAvailable = true;
                        window.RefreshProgress(error);
                        return;
                    }

                    ProgressData done = BuildProgress(new double[] { 100, 100, 100 }, "Sync finished");
                    done.WarningMessage = string.Format(
                        "{0} changesets pulled from Git, {1} pushed to Git.", result.PulledChangesets, result.PushedChangesets);

                    if (result.ConflictBranches.Count > 0)
                        done.WarningMessage += " Changed on both sides, not synced: " +
                            string.Join(", ", result.ConflictBranches);

                    window.RefreshProgress(done);
                    window.RefreshView(ViewType.BranchesView);
                    window.RefreshView(ViewType.ChangesetsView);

                    if (incomingChangesUpdater != null)
                        incomingChangesUpdater.Update(System.DateTime.Now);

                    if (shelvedChangesUpdater != null)
                        shelvedChangesUpdater.Update(System.DateTime.Now);
                });
        }

        static ProgressData BuildProgress(double[] phases, string status)
        {
            return new ProgressData
            {
                Status = status,
                ProgressValue = (phases[0] + phases[1] + phases[2]) / 3,
                PhasesProgressValues = phases
            };
        }

        static readonly string[] PHASE_TEXTS =
        {
            "Pulling from Git...",
            "Pushing to Git...",
            "Updating the Git repository..."
        };
    }
}
