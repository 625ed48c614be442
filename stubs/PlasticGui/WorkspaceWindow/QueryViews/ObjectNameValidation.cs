// Stands in for the GUI library's shared check of a new object name: the name is checked on the
// spot, then looked up on the server in the background; the dialog closes only when both pass.
using System;

using Codice.Client.Common.Threading;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    internal static class ObjectNameValidation
    {
        internal static readonly char[] InvalidChars = { '/', '\\', ':', '@', '#', '$', '*', '?', '"', '\'', '<', '>', '|' };

        /// <summary>
        /// null when the name can be used, else the message that says why not.
        /// </summary>
        internal static string GetNameError(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return PlasticLocalization.GetString(PlasticLocalization.Name.EmptyNameError);

            if (name.IndexOfAny(InvalidChars) >= 0)
            {
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.InvalidNameCharsError, string.Join(" ", InvalidChars));
            }

            return null;
        }

        /// <summary>
        /// Checks the name, then runs findConflict in the background: it returns the message of a
        /// clash with an existing object, or null.
        /// </summary>
        internal static void Validate(
            string name,
            Func<string> findConflict,
            IPlasticDialogCloser closer,
            IProgressControls progressControls)
        {
            string nameError = GetNameError(name);

            if (nameError != null)
            {
                progressControls.ShowError(nameError);
                return;
            }

            string conflict = null;

            progressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.ValidatingName));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => conflict = findConflict(),
                () =>
                {
                    progressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        progressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    if (conflict != null)
                    {
                        progressControls.ShowError(conflict);
                        return;
                    }

                    closer.CloseDialog();
                });
        }
    }
}
