/*
 * Opens the changelist dialog to create a changelist, edit one, or move changes into a new one,
 * then passes the dialog's data to ChangelistOperations together with the view to refresh. Each
 * entry point is async void, so no caller can observe a failure. For that reason every exception
 * thrown while awaiting the dialog or applying its result is caught here and sent to
 * ExceptionsHandler.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;

using Codice.CM.Common;
using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges.Changelists;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Changelists
{
    internal static class AsyncChangelistOperations
    {
        internal static async void CreateNew(
            WorkspaceInfo wkInfo, Window window, IRefreshableView refreshableView)
        {
            try
            {
                ChangelistCreationData changelistCreationData =
                    await CreateChangelistDialog.CreateChangelistAsync(wkInfo, window);

                ChangelistOperations.CreateNew(
                    wkInfo, refreshableView, changelistCreationData);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Follows the same flow as CreateNew, but the dialog is opened on the existing
        /// changelistInfo and its data is applied as an edit of that changelist.
        /// </summary>
        internal static async void Edit(
            WorkspaceInfo wkInfo, Window window, IRefreshableView refreshableView,
            ChangeListInfo changelistInfo)
        {
            try
            {
                ChangelistCreationData changelistCreationData =
                    await CreateChangelistDialog.EditChangelistAsync(wkInfo, window,
                        changelistInfo);

                ChangelistOperations.Edit(
                    wkInfo,
                    refreshableView,
                    changelistInfo,
                    changelistCreationData);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        internal static async void MoveToNewChangelist(
            WorkspaceInfo wkInfo, Window window, IRefreshableView refreshableView,
            List<ChangeInfo> changes)
        {
            try
            {
                ChangelistCreationData changelistCreationData =
                    await CreateChangelistDialog.CreateChangelistAsync(wkInfo, window);

                // If the dialog is cancelled, no changelist is created and the changes stay where
                // they are.
                if (!changelistCreationData.Result)
                    return;

                // Creates the changelist first, then moves the changes into it using the name
                // entered in the dialog.
                ChangelistOperations.CreateNew(
                    wkInfo, refreshableView, changelistCreationData);

                ChangelistOperations.MoveToChangelist(
                    wkInfo,
                    refreshableView,
                    changes,
                    changelistCreationData.ChangelistInfo.Name);
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }
    }
}
