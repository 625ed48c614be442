/*
 * Finds, for one changed path, the items a move could pair it with and lets the user choose one.
 * AskForMatches first computes the candidates from the workspace status. With none, it shows a
 * message and returns an empty SearchMatchesData without opening the dialog. Otherwise it shows
 * the dialog modally and reads the chosen path by list index, which maps straight into the
 * candidate list because the list shows the candidates' relative paths in the same order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs
{
    /// <summary>
    /// Lists the other halves a move could have: the private items for a deleted one, the
    /// deleted items for a private one. The user picks one.
    /// </summary>
    internal class SearchMatchesDialog : PlasticDialog, IDisposable
    {
        internal static SearchMatchesData AskForMatches(
            WorkspaceInfo wkInfo, Window window, string changePath)
        {
            List<ChangeInfo> candidates = GetCandidates(wkInfo, changePath);

            if (candidates.Count == 0)
            {
                GuiMessage.ShowInformation(PlasticLocalization.GetString(
                    PlasticLocalization.Name.SearchMatchesNoCandidates));
                return new SearchMatchesData();
            }

            using (SearchMatchesDialog dlg = new SearchMatchesDialog(wkInfo, changePath, candidates))
            {
                // Blocks until the dialog closes. The selected path is read afterwards whatever
                // the result, so callers check Result before using MatchPath.
                DialogResult dialogResult = dlg.ShowDialogSync<DialogResult>(window);

                return new SearchMatchesData
                {
                    Result = dialogResult == DialogResult.Ok,
                    MatchPath = dlg.GetSelectedPath()
                };
            }
        }

        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
        }

        SearchMatchesDialog(WorkspaceInfo wkInfo, string changePath, List<ChangeInfo> candidates)
        {
            mCandidates = candidates;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.SearchMatchesDialogTitle);
            Width = DIALOG_WIDTH;

            BuildComponents(wkInfo.ClientPath, changePath);
        }

        string GetSelectedPath()
        {
            int index = mCandidatesList.SelectedIndex;
            // A list index is also a candidate index; -1 means nothing is selected and gives null.
            return index < 0 ? null : mCandidates[index].Path;
        }

        void OkButton_Clicked(object sender, EventArgs e)
        {
            // With no selection, OK does nothing and the dialog stays open.
            if (mCandidatesList.SelectedIndex < 0)
                return;

            Close(DialogResult.Ok);
        }

        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        /// <summary>
        /// A deleted item (gone from disk) pairs with private items, anything else with deleted
        /// ones.
        /// </summary>
        static List<ChangeInfo> GetCandidates(WorkspaceInfo wkInfo, string changePath)
        {
            // A path that is neither a file nor a directory on disk counts as deleted.
            bool bIsDeleted = !File.Exists(changePath) && !Directory.Exists(changePath);

            // The status uses the default options with the FindMoved bit cleared.
            List<ChangeInfo> changes = GetStatus.ForWorkspace(
                wkInfo, GetStatus.DefaultOptions() & ~WorkspaceStatusOptions.FindMoved, null).Changes;

            // The changed item itself is never a candidate. For example, if src/a.txt is gone from
            // disk, the candidates are every uncontrolled item; if it exists, they are every
            // change carrying the Deleted bit.
            return changes.Where(c => c.Path != changePath && (bIsDeleted ?
                    !c.IsControlled() :
                    (c.ChangeTypes & ChangeTypes.Deleted) != 0))
                .ToList();
        }

        void BuildComponents(string wkPath, string changePath)
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.SearchMatchesDialogTitle));
            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.SearchMatchesDialogExplanation,
                Path.GetRelativePath(wkPath, changePath)));

            mCandidatesList = new ListBox();
            mCandidatesList.Height = LIST_HEIGHT;
            // Rows are the candidates' paths relative to the workspace root, in candidate order,
            // which GetSelectedPath relies on.
            mCandidatesList.ItemsSource = mCandidates
                .Select(c => Path.GetRelativePath(wkPath, c.Path)).ToList();
            // The first candidate starts selected. The list is never empty here, because
            // AskForMatches returns before building the dialog when there are no candidates.
            mCandidatesList.SelectedIndex = 0;

            AddComponents(mCandidatesList);

            mOkButton = Buttons.CreatePrimaryButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.SearchMatchesButton));
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Clicked);

            mCancelButton = Buttons.CreateButton(PlasticLocalization.GetString(
                PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);

            AddButtons(mOkButton, mCancelButton);
        }

        ListBox mCandidatesList;
        Button mOkButton;
        Button mCancelButton;

        readonly List<ChangeInfo> mCandidates;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int DIALOG_WIDTH = 600;
        const int LIST_HEIGHT = 200;
    }
}
