// Stands in for the GUI library's search of the other half of a move: for a deleted item the
// user picks the private item it became (or the other way round), and the pair is kept in the
// workspace as a move.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Commands;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Items;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public class SearchMatchesData
    {
        public bool Result { get; set; }
        // the local path picked as the other half of the move
        public string MatchPath { get; set; }
    }

    public class SearchMatchesOperation
    {
        public SearchMatchesOperation(
            WorkspaceInfo wkInfo,
            IWorkspaceWindow workspaceWindow,
            IPendingChangesView pendingChangesView,
            IProgressControls progressControls,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater)
        {
            mWkInfo = wkInfo;
            mWorkspaceWindow = workspaceWindow;
            mPendingChangesView = pendingChangesView;
            mProgressControls = progressControls;
            mPendingChangesUpdater = pendingChangesUpdater;
        }

        public void SearchMatches(
            ChangeInfo change,
            List<ChangeInfo> allChanges,
            Action<List<ChangeInfo>> successOperationDelegate)
        {
            SearchMatchesData data = mPendingChangesView.AskForMatches(change.Path);

            if (data == null || !data.Result)
                return;

            bool bIsDeleted = (change.ChangeTypes & ChangeTypes.Deleted) != 0;
            string source = bIsDeleted ? change.Path : data.MatchPath;
            string destination = bIsDeleted ? data.MatchPath : change.Path;

            List<ChangeInfo> matched = allChanges.FindAll(
                c => c.Path == source || c.Path == destination);

            ItemOperationRunner.Run(
                mWorkspaceWindow, null, mProgressControls,
                () => AddMove(source, destination),
                null, mPendingChangesUpdater,
                () => successOperationDelegate(matched));
        }

        void AddMove(string sourceLocalPath, string destinationLocalPath)
        {
            WorkspaceMetadata metadata = Workspaces.GetMetadata(mWkInfo);
            string source = Workspaces.ToWorkspacePath(mWkInfo.ClientPath, sourceLocalPath);
            string destination = Workspaces.ToWorkspacePath(mWkInfo.ClientPath, destinationLocalPath);

            if (!metadata.Files.ContainsKey(source))
                throw new IOException(string.Format("{0} is not under source control.", sourceLocalPath));

            metadata.Moves.RemoveAll(m => m.Source == source);
            metadata.Moves.Add(new MoveData { Source = source, Destination = destination });
            metadata.Save(mWkInfo.ClientPath);
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IPendingChangesView mPendingChangesView;
        readonly IProgressControls mProgressControls;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
    }
}
