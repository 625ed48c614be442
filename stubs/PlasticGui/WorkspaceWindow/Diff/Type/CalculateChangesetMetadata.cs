// Stand-in for the GUI library's background read of the changeset a diff view shows, for its
// properties header.
using Codice.Client.Common.Threading;
using Codice.CM.Common;

using PlasticGui.Diff;

namespace PlasticGui.WorkspaceWindow.Diff.Type
{
    public static class CalculateChangesetMetadata
    {
        public interface IPanel
        {
            void Fill(DiffViewObjectMetadata metadata);
        }

        public static void ForDisplay(
            RepositorySpec repSpec,
            ChangesetInfo changeset,
            IPanel panel,
            IProgressControls progressControls)
        {
            progressControls.ShowProgress(string.Empty);

            ChangesetInfo loaded = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    loaded = Plastic.API.GetChangesetInfoFromId(repSpec, changeset.ChangesetId);
                },
                /*afterOperationDelegate*/ delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    panel.Fill(new DiffViewObjectMetadata(loaded ?? changeset));
                });
        }
    }
}
