// Stands in for the GUI library's check of a hand-given merge ancestor: the changeset must exist in the repository.
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class MergeDialogValidation
    {
        /// <summary>
        /// On success the parameters keep the ancestor and the dialog closes; otherwise the
        /// progress controls show why.
        /// </summary>
        public static void AsyncValidation(
            MergeDialogParameters parameters,
            string ancestorText,
            IPlasticDialogCloser dialogCloser,
            IProgressControls progressControls)
        {
            long changesetId;
            if (!long.TryParse((ancestorText ?? string.Empty).Trim(), out changesetId))
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.MergeAncestorNotFound, ancestorText));
                return;
            }

            ChangesetInfo changeset = null;
            progressControls.ShowProgress(string.Empty);

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    changeset = Plastic.API.GetChangesetInfoFromId(parameters.RepSpec, changesetId);
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    if (changeset == null)
                    {
                        progressControls.ShowError(PlasticLocalization.GetString(
                            PlasticLocalization.Name.MergeAncestorNotFound, ancestorText));
                        return;
                    }

                    parameters.AncestorSpec = new ChangesetSpec(changesetId, parameters.RepSpec);
                    dialogCloser.CloseDialog();
                });
        }
    }
}
