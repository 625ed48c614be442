/*
 * A modal dialog that lists report lines in a fixed-height list. It has a single close button that
 * is both default and cancel, so Enter and Escape close it with DialogResult.Ok, just like a click
 * does. ShowAsync builds the dialog and completes once it is closed.
 */
using System.Collections;
using System.Threading.Tasks;

using Avalonia.Controls;

using Codice.CM.Common;
using PlasticGui;

using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    /// <summary>
    /// Modal list of the lines an update or switch left to the user: the items that kept their
    /// local changes instead of taking the new revision.
    /// </summary>
    internal class UpdateReportDialog : PlasticDialog
    {
        internal ListBox ReportList { get { return mReportList; } }
        internal Button CloseButton { get { return mCloseButton; } }

        internal static async Task ShowAsync(
            Window window, WorkspaceInfo wkInfo, IList reportLines)
        {
            UpdateReportDialog dialog = new UpdateReportDialog(wkInfo, reportLines);
            await dialog.ShowDialog<DialogResult>(window);
        }

        UpdateReportDialog(WorkspaceInfo wkInfo, IList reportLines)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.UpdateButton);
            Width = DIALOG_WIDTH;

            // The heading is the window title followed by " - " and the workspace name.
            SetTitle(string.Format("{0} - {1}", Title, wkInfo.Name));
            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.UpdateReportExplanation));

            mReportList = new ListBox();
            mReportList.Height = LIST_HEIGHT;
            // The lines are bound directly as the items source, so each entry shows as the list's
            // default rendering of that object.
            mReportList.ItemsSource = reportLines;

            mCloseButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CloseButton));
            mCloseButton.IsDefault = true;
            mCloseButton.IsCancel = true;
            mCloseButton.Click += (sender, e) => Close(DialogResult.Ok);

            AddComponents(mReportList);
            AddButtons(mCloseButton);
        }

        readonly ListBox mReportList;
        readonly Button mCloseButton;

        const int DIALOG_WIDTH = 700;
        const int LIST_HEIGHT = 220;
    }
}
