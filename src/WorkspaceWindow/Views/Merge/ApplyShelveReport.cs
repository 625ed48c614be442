/*
 * Shows the errors collected while applying a shelve in an error report dialog owned by the window
 * passed at construction. The dialog gets a localized title and explanation, and any exception
 * raised while showing it goes to ExceptionsHandler instead of propagating.
 */
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Merge;

using Codice.Client.Common.Threading;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    public class ApplyShelveReport : IApplyShelveReport
    {
        internal ApplyShelveReport(Window window)
        {
            mWindow = window;
        }

        /// <summary>
        /// This is async void, so the caller cannot await it or observe a failure; the surrounding
        /// try/catch is the only place an exception from building or showing the dialog is handled.
        /// </summary>
        async void IApplyShelveReport.Show(
            WorkspaceInfo wkInfo, List<ItemError> errors)
        {
            try
            {
                string title = PlasticLocalization.GetString(
                    PlasticLocalization.Name.ApplyShelveWindowTitle);

                string explanation = PlasticLocalization.GetString(
                    PlasticLocalization.Name.ApplyingShelveErrorBody);

                await ErrorReportDialog.ShowAsync(mWindow, wkInfo, errors, title, explanation);
            }
            catch (System.Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        readonly Window mWindow;
    }
}
