using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.History
{
    /// <summary>
    /// The changesets that changed an item, newest first, with their branch, date, author and
    /// comment; shown over the view it was opened from until closed.
    /// </summary>
    internal class HistoryView : DockPanel, IDisposable, IRefreshableView
    {
        internal ListBox ChangesetsListBox { get { return mChangesetsListBox; } }

        internal HistoryView(
            WorkspaceInfo wkInfo,
            RepositorySpec repSpec,
            Window window,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows,
            IWorkspaceWindow workspaceWindow,
            RevisionInfo revInfo,
            string name,
            string cmPath,
            NotifyStatusBar notifyStatusBar,
            OverlappedView overlappedView)
        {
            mRepSpec = repSpec;
            mName = name;
            mCmPath = cmPath;
            mNotifyStatusBar = notifyStatusBar;
            mOverlappedView = overlappedView;

            BuildComponents();
            ((IRefreshableView)this).Refresh();
        }

        void IRefreshableView.Refresh()
        {
            mNotifyStatusBar?.Notify(new NotifyStatusBar.Message(
                NotifyStatusBar.Message.Type.Progress,
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingHistory)));

            List<ChangesetInfo> history = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () => history = Plastic.API.GetItemHistory(mRepSpec, mCmPath),
                () =>
                {
                    mNotifyStatusBar?.ClearNotification();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mChangesetsListBox.ItemsSource = history.ConvertAll(BuildRow);
                });
        }

        public void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mCloseButton, CloseButton_Click);
        }

        void CloseButton_Click(object sender, EventArgs e)
        {
            mOverlappedView.ShowMainView();
        }

        static string BuildRow(ChangesetInfo changeset)
        {
            return string.Format("{0,-8} {1,-20} {2:yyyy/MM/dd HH:mm} {3,-16} {4}",
                "cs:" + changeset.ChangesetId,
                changeset.BranchName,
                changeset.LocalTimeStamp,
                changeset.Owner?.Data ?? string.Empty,
                changeset.Comment);
        }

        void BuildComponents()
        {
            TextBlock titleTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.HistoryViewTitle,
                    string.IsNullOrEmpty(mName) ? mCmPath : mName));
            titleTextBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

            mCloseButton = ControlBuilder.Buttons.CreateFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.ButtonClose));
            ToolTip.SetTip(mCloseButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.CloseViewTooltip));
            mEventExceptionsCatcher.SetClickEvent(mCloseButton, CloseButton_Click);

            DockPanel header = new DockPanel();
            header.Margin = new Thickness(10, 5);
            SetDock(mCloseButton, Dock.Right);
            header.Children.Add(mCloseButton);
            header.Children.Add(titleTextBlock);

            mChangesetsListBox = new ListBox();

            SetDock(header, Dock.Top);
            Children.Add(header);
            Children.Add(mChangesetsListBox);
        }

        Button mCloseButton;
        ListBox mChangesetsListBox;

        readonly RepositorySpec mRepSpec;
        readonly string mName;
        readonly string mCmPath;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly OverlappedView mOverlappedView;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
