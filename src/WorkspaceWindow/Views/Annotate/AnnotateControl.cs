/*
 * Shows a file revision with its annotation. A narrow editor on the left holds one line of
 * metadata per source line, and the main editor on the right holds the source. Refresh loads the
 * annotation on a worker thread and, if it is still the latest request, fills both editors.
 * UpdateDataText rebuilds the left side from mLines and mOptions, and scroll events keep it
 * aligned with the right. A right click records the annotated line under the pointer in
 * mContextMenuLine, which the menu operations then read to diff, annotate a parent or open the
 * semantic history.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using AvaloniaEdit;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using Codice.CM.Common.Preferences;
using Codice.CM.Common.Serialization;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Annotate;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Diff;
using XMergeAvalonia;

namespace PlasticAvalonia.WorkspaceWindow.Views.Annotate
{
    /// <summary>
    /// A file's text with, beside each line, the changeset, author, date and branch that last
    /// changed it. The annotation is computed in the background; the context menu acts on the
    /// line under the pointer.
    /// </summary>
    internal class AnnotateControl : DockPanel,
        IAnnotateViewMenuOperations,
        IAnnotateMetadataOptionsListener,
        MergetoolGui.ITextEditorOperations
    {
        /// <summary>
        /// localPath, when given, is the workspace file, for the semantic history of its methods.
        /// onAnnotatedRevisionChanged, when given, hears of every new revision the menu annotates.
        /// </summary>
        internal AnnotateControl(
            WorkspaceInfo wkInfo,
            Window parentWindow,
            RepositorySpec repSpec,
            RevisionInfo revInfo,
            OverlappedView overlappedView,
            string localPath,
            string cmPath,
            AnnotateMetadataOptions options,
            NotifyStatusBar notifyStatusBar,
            Action<AnnotateViewParams> onAnnotatedRevisionChanged,
            IPendingChangesUpdater pendingChangesUpdater,
            IIncomingChangesUpdater incomingChangesUpdater,
            IShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceWindow workspaceWindow,
            IRefreshView refreshView,
            IRegisterDiffWindows registerDiffWindows)
        {
            mWkInfo = wkInfo;
            mParentWindow = parentWindow;
            mOverlappedView = overlappedView;
            mNotifyStatusBar = notifyStatusBar;
            mOnAnnotatedRevisionChanged = onAnnotatedRevisionChanged;
            mPendingChangesUpdater = pendingChangesUpdater;
            mIncomingChangesUpdater = incomingChangesUpdater;
            mShelvedChangesUpdater = shelvedChangesUpdater;
            mWorkspaceWindow = workspaceWindow;
            mRefreshView = refreshView;
            mRegisterDiffWindows = registerDiffWindows;
            // With no options given, the saved preferences decide which metadata fields show.
            mOptions = options ?? AnnotatePreferences.LoadMetadataOptions();

            // mParams is replaced whenever another revision is annotated, and the menu operations
            // read the current one.
            mParams = new AnnotateViewParams(repSpec, revInfo, cmPath, localPath);

            BuildComponents(parentWindow, refreshView);
        }

        internal void HideToolbarButtons()
        {
            mRefreshButton.IsVisible = false;
        }

        internal void Refresh(bool bKeepScrollPosition)
        {
            // Reloads the revision shown now.
            Refresh(mParams, bKeepScrollPosition);
        }

        /// <summary>
        /// Only the last request shows its result; one that finishes late is dropped.
        /// </summary>
        internal void Refresh(AnnotateViewParams parameters, bool bKeepScrollPosition)
        {
            mParams = parameters;
            // Each load takes a new number, and its completion compares it with mRequest. With
            // loads 1 and 2 started back to back, load 1 finishing after load 2 began is dropped,
            // and only load 2 fills the editors.
            int request = ++mRequest;
            // Captured before the load so the scroll position can be put back after the text is
            // replaced.
            double verticalOffset = mTextEditor.VerticalOffset;
            AnnotateResult result = null;

            // The editor stays disabled until the latest request finishes; a dropped request
            // leaves it disabled for the newer one to enable.
            mTextEditor.IsEnabled = false;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    result = LoadAnnotation.ForParams(parameters);
                },
                delegate
                {
                    // Dispose also increments mRequest, so a load finishing after disposal does
                    // nothing.
                    if (request != mRequest)
                        return;

                    // Enabled before the error check, so a failed load does not leave the editor
                    // locked.
                    mTextEditor.IsEnabled = true;

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.HandleException(waiter.Exception);
                        return;
                    }

                    // Lines are set before the data text is rebuilt, because UpdateDataText walks
                    // mLines.
                    mLines = result.Lines;
                    mTextEditor.Document.Text = result.Text;
                    DiffEditors.SetSyntaxHighlighting(mTextEditor, parameters.CmPath);
                    UpdateDataText();

                    // The captured offset is restored only when asked; otherwise the editor keeps
                    // whatever offset it has after its text was replaced.
                    if (bKeepScrollPosition)
                        mTextEditor.ScrollToVerticalOffset(verticalOffset);
                });
        }

        internal void Dispose()
        {
            // Bumping the request number makes any load still running drop its result.
            mRequest++;
            mTextEditor.ContextRequested -= TextEditor_ContextRequested;
            mTextEditor.TextArea.TextView.ScrollOffsetChanged -= TextView_ScrollOffsetChanged;
            mEventExceptionsCatcher.UnsetClickEvent(mRefreshButton, RefreshButton_Click);
            mContextMenu.Dispose();
        }

        void IAnnotateMetadataOptionsListener.OnMetadataOptionsChanged(
            AnnotateMetadataOptions options)
        {
            // The options are persisted, then the side column is rebuilt from mOptions rather than
            // from the argument.
            AnnotatePreferences.SaveMetadataOptions(options);
            UpdateDataText();
        }

        void IAnnotateViewMenuOperations.DiffBranch(IRefreshView refreshView)
        {
            // The branch is looked up by the name recorded on the line the context menu was opened
            // on.
            DiffWindow.LaunchBranchDiffs(
                mWkInfo, mParams.RepSpec, mRegisterDiffWindows, refreshView,
                mPendingChangesUpdater, mIncomingChangesUpdater, mShelvedChangesUpdater,
                mWorkspaceWindow,
                Plastic.API.GetBranchInfo(mParams.RepSpec, mContextMenuLine.BranchName));
        }

        void IAnnotateViewMenuOperations.DiffChangeset(IRefreshView refreshView)
        {
            DiffWindow.LaunchChangesetDiffs(
                mWkInfo, mParams.RepSpec, mRegisterDiffWindows, refreshView,
                mPendingChangesUpdater, mIncomingChangesUpdater, mShelvedChangesUpdater,
                mWorkspaceWindow, mContextMenuLine.Changeset.ChangesetId);
        }

        /// <summary>
        /// The revision before the annotated one: the content of the path in the parent of the
        /// changeset that brought it.
        /// </summary>
        void IAnnotateViewMenuOperations.AnnotateParentRevision()
        {
            // The annotated revision's changeset is fetched to learn its parent, unlike
            // AnnotateParentChangeset, which uses the parent of the clicked line's changeset.
            ChangesetInfo changeset = Plastic.API.GetChangesetInfoFromId(
                mParams.RepSpec, mParams.RevInfo.ChangesetId);

            AnnotateRevisionInChangeset(changeset.ParentId);
        }

        void IAnnotateViewMenuOperations.AnnotateParentChangeset()
        {
            AnnotateRevisionInChangeset(mContextMenuLine.Changeset.ParentId);
        }

        void IAnnotateViewMenuOperations.ShowSemanticHistory()
        {
            DynamicViewHandler.ShowMethodHistoryDynamicView(
                mWkInfo, mParams.RepSpec, mParentWindow, mOverlappedView, mParams.RevInfo,
                mParams.CmPath, mParams.LocalPath, mContextMenuLine.LineNumber, 1,
                mNotifyStatusBar, mRegisterDiffWindows, mRefreshView,
                mPendingChangesUpdater, mIncomingChangesUpdater, mShelvedChangesUpdater,
                mWorkspaceWindow);
        }

        bool MergetoolGui.ITextEditorOperations.HasSelectedText()
        {
            // Any non-empty selection counts.
            return mTextEditor.SelectionLength > 0;
        }

        bool MergetoolGui.ITextEditorOperations.ExistsPreviousSelection()
        {
            return mPreviousSelection != null;
        }

        void MergetoolGui.ITextEditorOperations.AddSelectedTextToDiffSelection()
        {
            // The selected text is kept as a string, so it survives later selection changes and
            // reloads.
            mPreviousSelection = mTextEditor.SelectedText;
        }

        void MergetoolGui.ITextEditorOperations.DiffSelectedTextWithPreviousSelection(
            SaveGuiClientConfig config)
        {
            // Compares the stored selection with the current one, passing the file's path for both
            // texts, with no differences ignored.
            XDiffWindow window = new XDiffWindow(
                mPreviousSelection, mParams.CmPath, mParams.CmPath,
                mTextEditor.SelectedText, mParams.CmPath, mParams.CmPath,
                ComparisonMethod.IgnoreNone);

            if (mParentWindow != null)
                window.Show(mParentWindow);
            else
                window.Show();
        }

        void AnnotateRevisionInChangeset(long changesetId)
        {
            // When no revision comes back for the path in that changeset, the user is informed and
            // the view stays as it is.
            RevisionInfo revInfo = LoadAnnotation.GetRevision(
                mParams.RepSpec, changesetId, mParams.CmPath);

            if (revInfo == null)
            {
                GuiMessage.ShowInformation(PlasticLocalization.GetString(
                    PlasticLocalization.Name.CantAnnotateItem));
                return;
            }

            AnnotateViewParams parameters = new AnnotateViewParams(
                mParams.RepSpec, revInfo, mParams.CmPath, mParams.LocalPath);

            // A different revision opens without keeping the scroll position; the owner is told
            // right after the load starts, not when it ends.
            Refresh(parameters, false);

            if (mOnAnnotatedRevisionChanged != null)
                mOnAnnotatedRevisionChanged(parameters);
        }

        void UpdateDataText()
        {
            StringBuilder result = new StringBuilder();

            // Lines are joined with '\n' and no trailing break, so the data editor has exactly one
            // line per annotated line and line N on each side belongs together. With no lines the
            // text is empty.
            foreach (AnnotatedLine line in mLines)
            {
                if (result.Length > 0)
                    result.Append('\n');

                result.Append(GetLineData(line));
            }

            mDataTextEditor.Document.Text = result.ToString();
            // Setting the new text may move the data editor's scroll, so it is aligned with the
            // main editor again.
            mDataTextEditor.ScrollToVerticalOffset(mTextEditor.VerticalOffset);
        }

        string GetLineData(AnnotatedLine line)
        {
            List<string> fields = new List<string>();

            // Fields are padded to fixed widths to form rough columns; a longer value is not cut
            // and pushes the rest to the right. With changeset and branch on, changeset 42 on
            // /main gives "cs:42" padded to 8, then two spaces, then "/main", leaving five spaces
            // between.
            if (mOptions.ShowChangeset)
                fields.Add(("cs:" + line.Changeset.ChangesetId).PadRight(8));
            // The owner is turned into a user name through the server, for every line on each
            // rebuild.
            if (mOptions.ShowAuthor)
                fields.Add(Plastic.API.GetUserName(
                    mParams.RepSpec.Server, line.Changeset.Owner).PadRight(12));
            if (mOptions.ShowDate)
                fields.Add(line.Changeset.LocalTimeStamp.ToString("yyyy/MM/dd HH:mm"));
            if (mOptions.ShowBranch)
                fields.Add(line.BranchName);

            return string.Join("  ", fields);
        }

        void TextEditor_ContextRequested(object sender, ContextRequestedEventArgs e)
        {
            // From the keyboard there is no pointer: the menu acts on the caret's line.
            Point position = new Point(0, 0);
            // Caret.Line counts from 1, so 1 is subtracted to index mLines.
            int lineIndex = mTextEditor.TextArea.Caret.Line - 1;

            // With a pointer, the line under it takes the place of the caret's; a point that
            // yields no text position keeps the caret line.
            if (e.TryGetPosition(mTextEditor, out position))
            {
                TextViewPosition? textPosition = mTextEditor.GetPositionFromPoint(position);

                if (textPosition.HasValue)
                    lineIndex = textPosition.Value.Line - 1;
            }

            // An index outside mLines, as when the text is empty, gives the menu a null line.
            mContextMenuLine = lineIndex >= 0 && lineIndex < mLines.Count ?
                mLines[lineIndex] : null;

            mContextMenu.UpdateAnnotatedLine(mContextMenuLine, mParams.CmPath);
            mContextMenu.Popup(mTextEditor, position);
            // Marked handled so the event goes no further.
            e.Handled = true;
        }

        void TextView_ScrollOffsetChanged(object sender, EventArgs e)
        {
            // The data editor hides its vertical scroll bar and only follows the main editor's
            // offset.
            mDataTextEditor.ScrollToVerticalOffset(mTextEditor.VerticalOffset);
        }

        void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            Refresh(true);
        }

        void BuildComponents(Window parentWindow, IRefreshView refreshView)
        {
            mRefreshButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.RefreshButton));
            mRefreshButton.HorizontalAlignment = HorizontalAlignment.Left;
            mRefreshButton.Margin = new Thickness(5);
            mEventExceptionsCatcher.SetClickEvent(mRefreshButton, RefreshButton_Click);

            mTextEditor = DiffEditors.Create(
                string.Empty, mParams.CmPath, true, new DiffLinesRenderer());
            mTextEditor.ContextRequested += TextEditor_ContextRequested;
            mTextEditor.TextArea.TextView.ScrollOffsetChanged += TextView_ScrollOffsetChanged;

            mDataTextEditor = DiffEditors.Create(
                string.Empty, null, true, new DiffLinesRenderer());
            mDataTextEditor.ShowLineNumbers = false;
            mDataTextEditor.VerticalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Hidden;

            // The control itself serves as the menu's operations, options listener and text editor
            // operations.
            mContextMenu = new AnnotateTextViewContextMenu(
                parentWindow, mTextEditor, mDataTextEditor, mOptions,
                this, this, this, refreshView);

            Grid content = new Grid();
            // The data column starts 280 wide, the splitter takes its own width, and the source
            // text fills the rest; the data editor stays in column 0 by default.
            content.ColumnDefinitions = new ColumnDefinitions("280,Auto,*");

            GridSplitter splitter = Splitters.CreateVerticalSplitter();
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(mTextEditor, 2);

            content.Children.Add(mDataTextEditor);
            content.Children.Add(splitter);
            content.Children.Add(mTextEditor);

            DockPanel.SetDock(mRefreshButton, Dock.Top);
            Children.Add(mRefreshButton);
            Children.Add(content);
        }

        AnnotateViewParams mParams;
        List<AnnotatedLine> mLines = new List<AnnotatedLine>();
        /// <summary>
        /// The annotated line the context menu was last opened on; null when it was opened outside
        /// the lines.
        /// </summary>
        AnnotatedLine mContextMenuLine;
        /// <summary>
        /// Null until a selection is stored for diffing.
        /// </summary>
        string mPreviousSelection;
        /// <summary>
        /// Number of the latest load; only the load holding it may fill the editors.
        /// </summary>
        int mRequest;

        Button mRefreshButton;
        TextEditor mTextEditor;
        TextEditor mDataTextEditor;
        AnnotateTextViewContextMenu mContextMenu;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly AnnotateMetadataOptions mOptions;
        readonly WorkspaceInfo mWkInfo;
        readonly Window mParentWindow;
        readonly OverlappedView mOverlappedView;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly Action<AnnotateViewParams> mOnAnnotatedRevisionChanged;
        readonly IPendingChangesUpdater mPendingChangesUpdater;
        readonly IIncomingChangesUpdater mIncomingChangesUpdater;
        readonly IShelvedChangesUpdater mShelvedChangesUpdater;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IRefreshView mRefreshView;
        readonly IRegisterDiffWindows mRegisterDiffWindows;
    }
}
