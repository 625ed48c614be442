// Stands in for the GUI library's saving of a repository revision to a file the user picks, and the file name it suggests.
using System.IO;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Items.SaveTree
{
    public static class SaveRevisionOperation
    {
        /// <summary>
        /// A null path (the user cancelled the file picker) saves nothing.
        /// </summary>
        public static void SaveRevision(
            RepositorySpec repSpec,
            string path,
            RevisionInfo revInfo,
            IProgressControls progressControls)
        {
            if (string.IsNullOrEmpty(path))
                return;

            progressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.SaveRevisionAsMenuOption));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    File.WriteAllBytes(path, Store.GetBlob(repSpec, revInfo.Hash));
                },
                delegate
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                        progressControls.ShowError(waiter.Exception.Message);
                });
        }
    }

    public static class DefaultRevisionName
    {
        /// <summary>
        /// "file.txt" of changeset 12 gives "file#cs12.txt".
        /// </summary>
        public static string Get(string name, long changeset)
        {
            return string.Format("{0}#cs{1}{2}",
                Path.GetFileNameWithoutExtension(name), changeset, Path.GetExtension(name));
        }
    }
}
