/*
 * Shows a right-aligned link button. When it is clicked, a worker thread reads the user's last
 * changesets, newest first, and keeps up to ten distinct non-blank comments. The flyout menu is
 * then built and opened on the button. The workspace is found by id on each use, so an id that no
 * longer matches any workspace hides the panel and yields an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.CM.Common;
using Codice.Client.Common.Threading;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    /// <summary>
    /// The recent comments button under a comment box. The comments are the user's latest
    /// check-in comments in the workspace's repository, read when the menu opens.
    /// </summary>
    internal class RecentCommentsPanel : DockPanel, IDisposable
    {
        internal Button RecentCommentsButton { get { return mRecentCommentsButton; } }

        internal RecentCommentsPanel(
            Guid wkId,
            RecentCommentsMenu.IRecentComments recentComments,
            string viewName)
        {
            mWkId = wkId;
            mRecentComments = recentComments;

            mRecentCommentsButton = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.RecentComments));
            mRecentCommentsButton.HorizontalAlignment = HorizontalAlignment.Right;
            mEventExceptionsCatcher.SetClickEvent(mRecentCommentsButton, RecentCommentsButton_Click);

            Children.Add(mRecentCommentsButton);
        }

        /// <summary>
        /// Shown only when the comment box belongs to a known workspace.
        /// </summary>
        internal void UpdateVisibility()
        {
            IsVisible = GetWorkspace(mWkId) != null;
        }

        public void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mRecentCommentsButton, RecentCommentsButton_Click);
        }

        void RecentCommentsButton_Click(object sender, EventArgs e)
        {
            // Assigned on the waiter's thread and read in the after-operation delegate. It stays
            // null only when an exception occurred, and that path returns before the menu is
            // built.
            List<string> comments = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => comments = LoadRecentComments(GetWorkspace(mWkId)),
                () =>
                {
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    // The menu is rebuilt on every click, so it shows the comments read for this
                    // click.
                    FlyoutBase.SetAttachedFlyout(
                        mRecentCommentsButton, RecentCommentsMenu.Build(comments, mRecentComments));
                    FlyoutBase.ShowAttachedFlyout(mRecentCommentsButton);
                });
        }

        internal static List<string> LoadRecentComments(WorkspaceInfo wkInfo)
        {
            List<string> result = new List<string>();

            if (wkInfo == null)
                return result;

            // Asks for at most QUERY_LIMIT (50) of the user's changesets, newest first.
            QueryResult queryResult = Plastic.API.FindQuery(wkInfo,
                "find changeset where owner='me' order by date desc limit " + QUERY_LIMIT);

            // The result is a list of row lists, and each inner item is taken as a ChangesetInfo.
            foreach (IList rows in queryResult.Result)
            {
                foreach (ChangesetInfo changeset in rows)
                {
                    // Blank and repeated comments are skipped. For the comments "a", "", "a", "b"
                    // the result is ["a", "b"].
                    if (string.IsNullOrWhiteSpace(changeset.Comment) || result.Contains(changeset.Comment))
                        continue;

                    result.Add(changeset.Comment);

                    // Stops at MAX_COMMENTS (10). The result can be shorter when the 50 rows hold
                    // fewer distinct comments.
                    if (result.Count == MAX_COMMENTS)
                        return result;
                }
            }

            return result;
        }

        static WorkspaceInfo GetWorkspace(Guid wkId)
        {
            return Plastic.API.GetAllWorkspaces().Find(wkInfo => wkInfo.Id == wkId);
        }

        readonly Guid mWkId;
        readonly RecentCommentsMenu.IRecentComments mRecentComments;
        readonly Button mRecentCommentsButton;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int MAX_COMMENTS = 10;
        const int QUERY_LIMIT = 50;
    }
}
