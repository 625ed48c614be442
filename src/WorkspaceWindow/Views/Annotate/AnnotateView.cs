using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.Diff.Annotate;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.Annotate
{
    /// <summary>
    /// A file's revision line by line, each line with the changeset that last changed it and its
    /// author; shown over the view it was opened from until closed.
    /// </summary>
    internal class AnnotateView : DockPanel, IDisposable, IRefreshableView
    {
        internal ListBox LinesListBox { get { return mLinesListBox; } }

        internal AnnotateView(
            WorkspaceInfo wkInfo,
            Window window,
            RepositorySpec repSpec,
            OverlappedView overlappedView,
            RevisionInfo revInfo,
            string cmPath,
            DynamicViewSplitterPositions splitterPositions,
            NotifyStatusBar notifyStatusBar,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows)
        {
            mRepSpec = repSpec;
            mOverlappedView = overlappedView;
            mRevInfo = revInfo;
            mCmPath = cmPath;
            mNotifyStatusBar = notifyStatusBar;

            BuildComponents();
            ((IRefreshableView)this).Refresh();
        }

        void IRefreshableView.Refresh()
        {
            mNotifyStatusBar?.Notify(new NotifyStatusBar.Message(
                NotifyStatusBar.Message.Type.Progress,
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingAnnotate)));

            string text = null;
            DiffAnnotation annotation = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                () =>
                {
                    text = RepositoryDifferences.GetText(mRepSpec, mRevInfo.Hash);
                    annotation = BuildDiffAnnotateLoader.FromObjectInfo(mRepSpec, mRevInfo).Load(
                        new DiffViewEntry(mRepSpec, mCmPath, null, mRevInfo));
                },
                () =>
                {
                    mNotifyStatusBar?.ClearNotification();

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.DisplayException(waiter.Exception);
                        return;
                    }

                    mLinesListBox.ItemsSource = BuildLines(text, annotation);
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

        /// <summary>
        /// Each line reads "changeset author number text".
        /// </summary>
        static List<string> BuildLines(string text, DiffAnnotation annotation)
        {
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            List<string> result = new List<string>();

            for (int i = 0; i < lines.Length; i++)
            {
                ChangesetInfo changeset = annotation != null && i < annotation.Lines.Count ?
                    annotation.Lines[i] : null;

                result.Add(string.Format("{0,-8} {1,-16} {2,5}  {3}",
                    changeset == null ? string.Empty : "cs:" + changeset.ChangesetId,
                    changeset?.Owner?.Data ?? string.Empty,
                    i + 1,
                    lines[i]));
            }

            return result;
        }

        void BuildComponents()
        {
            TextBlock titleTextBlock = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.AnnotateViewTitle,
                    mCmPath, mRevInfo.ChangesetId));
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

            mLinesListBox = new ListBox();
            mLinesListBox.FontFamily = new FontFamily("monospace");

            SetDock(header, Dock.Top);
            Children.Add(header);
            Children.Add(mLinesListBox);
        }

        Button mCloseButton;
        ListBox mLinesListBox;

        readonly RepositorySpec mRepSpec;
        readonly OverlappedView mOverlappedView;
        readonly RevisionInfo mRevInfo;
        readonly string mCmPath;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
