/*
 * Shows one item's diff inside a grid whose lower row hosts a message, a single-content control or
 * a two-sided diff control. The ShowDiff methods turn an entry, a history pair or a pending change
 * into a Load call. Load reads both texts in the background and, on finishing, swaps the right
 * control into the host. A request counter, bumped by Load, ShowMessage and Dispose, makes sure
 * only the latest request's result is shown. A workspace file shown on both sides can be edited on
 * the right; HasUnsavedChanges, SaveChanges and DiscardChanges compare the editor with the text
 * last loaded or saved.
 */
using System.Collections.Generic;
using System.IO;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using Codice.Client.BaseCommands.Differences;
using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.CodeReview;
using Codice.CM.Common;
using Codice.CM.Common.Mount;
using DiffAvalonia.CodeReview;
using PlasticGui;
using PlasticGui.Diff.Annotate;
using PlasticGui.WorkspaceWindow.Diff;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo;
using SemanticMergeAvalonia.Merge;
using XDiffGui;

namespace PlasticAvalonia.Diff
{
    /// <summary>
    /// The diff of one item: both contents side by side with their differences painted, one
    /// content alone when the item exists on one side only, or a message. Contents load in the
    /// background; a workspace file's side can be edited and saved.
    /// </summary>
    internal class DiffViewer : Grid
    {
        internal DiffViewManager DiffViewManager { get { return mDiffViewManager; } }
        internal DiffControl DiffControl { get { return mDiffControl; } }
        internal DiffContentControl ContentControl { get { return mContentControl; } }
        internal string EditedFile { get { return mEditedFile; } }

        /// <summary>
        /// With a container, the viewer shows a close button that asks the container to hide it.
        /// The code review listener, when given, gets comment icons beside the texts.
        /// </summary>
        internal DiffViewer(
            WorkspaceInfo wkInfo,
            BranchResolver brResolver,
            Window parentWindow,
            ISelectedDiffViewEntryProvider selectedDiffViewEntryProvider,
            ICodeReviewIconsBarListener codeReviewIconsBarListener,
            IDiffAnnotateLoader<DiffAnnotation> annotateLoader,
            DiffPanel.IDiffViewerContainer diffViewerContainer,
            IMultiFileSemanticDiffInfoUpdater semanticDiffInfoUpdater,
            bool bShowTitles,
            IFileNavigator fileNavigator)
        {
            mWkInfo = wkInfo;
            // Must be set before BuildComponents, which reads it to decide whether to add the
            // close button.
            mDiffViewerContainer = diffViewerContainer;
            mbShowTitles = bShowTitles;
            mDiffViewManager = new DiffViewManager(wkInfo, brResolver);

            BuildComponents(codeReviewIconsBarListener);
        }

        internal void SetAfterSaveChangesListener(IAfterSaveChangesListener listener)
        {
            mAfterSaveChangesListener = listener;
        }

        internal void SetRunAfterSetDifferencesInfo(IRunAfterSetDifferencesInfo runAfter)
        {
            mRunAfterSetDifferencesInfo = runAfter;
        }

        /// <summary>
        /// With bShowMessage the empty viewer says that nothing is selected; else it stays blank.
        /// </summary>
        internal void ShowNoItemsSelectedPanel(bool bShowMessage)
        {
            // An empty message still replaces whatever was shown, leaving the viewer blank.
            ShowMessage(bShowMessage ?
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffViewerNoItemSelected) :
                string.Empty);
        }

        internal void ShowMessage(string message)
        {
            // Bumping the counter drops any load still in flight; clearing the edited file makes
            // HasUnsavedChanges false for the message view.
            mRequest++;
            mEditedFile = null;
            mMessage.Text = message;
            mContentHost.Child = mMessage;
        }

        /// <summary>
        /// Forgets what is shown, so the next selection loads its contents again.
        /// </summary>
        // The pending changes clear it from their background refresh; the panel changes on the UI
        // thread.
        internal void ClearDataProvider()
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() => ShowNoItemsSelectedPanel(false));
        }

        internal DiffViewEntry GetCachedDiffViewEntry(MountPoint mount, FileDifference difference)
        {
            return mDiffViewManager.GetCachedDiffViewEntry(mount, difference);
        }

        internal List<DiffViewEntry> GetCachedDiffViewEntries(List<ClientDiff> diffs)
        {
            List<DiffViewEntry> result = new List<DiffViewEntry>();

            // One entry per diff, in the same order as the diffs.
            foreach (ClientDiff diff in diffs)
                result.Add(GetCachedDiffViewEntry(diff.Mount.Mount, diff.Diff));

            return result;
        }

        internal void ShowDiffFromDiff(MountPoint mount, FileDifference difference)
        {
            ShowDiffFromDiffViewEntry(GetCachedDiffViewEntry(mount, difference));
        }

        internal void ShowDiffFromDiffViewEntry(DiffViewEntry entry)
        {
            // A null entry shows the nothing selected message rather than loading anything.
            if (entry == null)
            {
                ShowNoItemsSelectedPanel(true);
                return;
            }

            // The texts are passed as delegates so they are read in the background; a side whose
            // revision is null counts as missing. An entry is never editable, because the editable
            // file is null.
            Load(
                entry.Path,
                () => mDiffViewManager.GetText(entry, true),
                () => mDiffViewManager.GetText(entry, false),
                GetRevisionTitle(entry.Path, entry.Left.Revision),
                GetRevisionTitle(entry.Path, entry.Right.Revision),
                entry.Left.Revision == null,
                entry.Right.Revision == null,
                null);
        }

        /// <summary>
        /// Two entries of an item's history: the older one (none when the item was added) on the
        /// left, the newer one on the right.
        /// </summary>
        internal void ShowDiffFromHistory(
            HistoryRevision firstRevision,
            HistoryRevision secondRevision,
            RepositorySpec repSpec,
            string cmPath,
            long itemId)
        {
            // The first revision becomes the left side and the second the right side.
            ShowDiffFromDiffViewEntry(new DiffViewEntry(repSpec, cmPath,
                DiffViewEntryHistoryRevisionAdapter.BuildRevisionInfo(firstRevision, itemId),
                DiffViewEntryHistoryRevisionAdapter.BuildRevisionInfo(secondRevision, itemId)));
        }

        /// <summary>
        /// A pending change compares the file's loaded content (under its old path when it was
        /// moved) with the file on disk, which can be edited here.
        /// </summary>
        internal void ShowDiffFromChange(ChangeInfo change, ChangeInfo changedForMoved)
        {
            string path = change.Path;
            // A moved file's base text is read from its old path; for example, moved from a/x.cs
            // to b/x.cs, the base comes from a/x.cs and the disk text from b/x.cs.
            string basePath = string.IsNullOrEmpty(change.OldPath) ? path : change.OldPath;
            // Added, private and ignored files have no base text, so the left side is empty and
            // marked missing.
            bool bIsNew = (change.ChangeTypes &
                (ChangeTypes.Added | ChangeTypes.Private | ChangeTypes.Ignored)) != 0;
            bool bIsDeleted = (change.ChangeTypes & ChangeTypes.Deleted) != 0;
            WorkspaceInfo wkInfo = mWkInfo;

            // The right side is empty when the file is deleted or no longer on disk. A new or
            // deleted file ends up in the single-content control, so only a changed file that
            // exists on both sides is editable.
            Load(
                path,
                () => bIsNew ? string.Empty : RepositoryDifferences.GetBaseText(wkInfo, basePath),
                () => bIsDeleted || !File.Exists(path) ? string.Empty : File.ReadAllText(path),
                basePath,
                path,
                bIsNew,
                bIsDeleted,
                bIsDeleted ? null : path);
        }

        internal bool HasUnsavedChanges()
        {
            // True only while an editable file is shown and its editor differs from the last
            // loaded or saved text; editing "a" to "ab" gives true, and editing it back to "a"
            // gives false again.
            return mEditedFile != null && mDiffControl.RightEditor.Text != mSavedText;
        }

        internal void SaveChanges()
        {
            if (!HasUnsavedChanges())
                return;

            string file = mEditedFile;
            // The saved text is updated so HasUnsavedChanges turns false once the write succeeds;
            // the listener is then told the path that was written.
            mSavedText = mDiffControl.RightEditor.Text;
            File.WriteAllText(file, mSavedText);

            if (mAfterSaveChangesListener != null)
                mAfterSaveChangesListener.AfterSaveChanges(file);
        }

        internal void DiscardChanges()
        {
            // Restoring the last loaded or saved text also makes HasUnsavedChanges false.
            if (HasUnsavedChanges())
                mDiffControl.RightEditor.Text = mSavedText;
        }

        internal void Dispose()
        {
            // Bumping the counter makes a load still running drop its result; the close button
            // exists only when there is a container.
            mRequest++;
            if (mCloseButton != null)
                mCloseButton.Click -= CloseButton_Click;
        }

        delegate string LoadText();

        /// <summary>
        /// Only the last request shows its result; one that finishes late is dropped. A side
        /// that does not exist shows the other side alone.
        /// </summary>
        void Load(
            string path,
            LoadText loadLeft,
            LoadText loadRight,
            string leftTitle,
            string rightTitle,
            bool bLeftMissing,
            bool bRightMissing,
            string editableFile)
        {
            // The request number is captured here; if a newer Load, ShowMessage or Dispose changes
            // mRequest, this load's result is dropped. For example, selecting A takes request 5
            // and selecting B request 6; when A finishes later, 5 differs from 6 and nothing is
            // shown.
            int request = ++mRequest;
            string leftText = null;
            string rightText = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    // Both texts are read one after the other on the background side; if either
                    // read throws, the completion branch sees the exception.
                    leftText = loadLeft();
                    rightText = loadRight();
                },
                delegate
                {
                    if (request != mRequest)
                        return;

                    // The error is reported and its message takes the place of the diff.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.HandleException(waiter.Exception);
                        ShowMessage(waiter.Exception.Message);
                        return;
                    }

                    // With one side missing, the other side is shown alone with its own title and
                    // cannot be edited.
                    if (bLeftMissing || bRightMissing)
                    {
                        mEditedFile = null;
                        mContentControl.SetText(
                            bLeftMissing ? rightText : leftText,
                            GetTitle(bLeftMissing ? rightTitle : leftTitle),
                            path);
                        mContentHost.Child = mContentControl;
                    }
                    else
                    {
                        mDiffControl.SetTexts(
                            leftText, GetTitle(leftTitle), path,
                            rightText, GetTitle(rightTitle), path,
                            ComparisonMethod.IgnoreNone);
                        // The right editor is read-only unless a workspace file was given, and the
                        // loaded right text becomes the baseline for unsaved-change checks.
                        mDiffControl.RightEditor.IsReadOnly = editableFile == null;
                        mEditedFile = editableFile;
                        mSavedText = rightText;
                        mContentHost.Child = mDiffControl;
                        mDiffControl.GoToDifference(0);
                    }

                    // Runs after either branch that shows a diff, never after an error or a
                    // dropped request.
                    if (mRunAfterSetDifferencesInfo != null)
                        mRunAfterSetDifferencesInfo.Run();
                });
        }

        string GetTitle(string title)
        {
            // With titles turned off every title is blank.
            return mbShowTitles ? title : string.Empty;
        }

        static string GetRevisionTitle(string path, RevisionInfo revision)
        {
            // A missing revision is titled with the path alone; otherwise the path is followed by
            // the localized changeset title built from the changeset id.
            if (revision == null)
                return path;

            return string.Format("{0} - {1}", path, PlasticLocalization.GetString(
                PlasticLocalization.Name.DiffChangesetTitle, revision.ChangesetId));
        }

        void CloseButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            mDiffViewerContainer.SetDiffViewerVisible(false, true);
        }

        void BuildComponents(ICodeReviewIconsBarListener codeReviewIconsBarListener)
        {
            // Each control gets its own icons bar, and neither gets one when there is no code
            // review listener.
            mDiffControl = new DiffControl(codeReviewIconsBarListener == null ?
                null : new CodeReviewIconsBar(codeReviewIconsBarListener));
            mContentControl = new DiffContentControl(codeReviewIconsBarListener == null ?
                null : new CodeReviewIconsBar(codeReviewIconsBarListener));

            mMessage = TextBlocks.CreateTextBlock(string.Empty);
            mMessage.HorizontalAlignment = HorizontalAlignment.Center;
            mMessage.VerticalAlignment = VerticalAlignment.Center;

            mContentHost = new Border();
            mContentHost.Child = mMessage;

            // Row 0 sizes to the close button when there is one; row 1 takes the rest for the
            // content.
            RowDefinitions = new RowDefinitions("Auto,*");
            Grid.SetRow(mContentHost, 1);
            Children.Add(mContentHost);

            // Without a container no close button is made and mCloseButton stays null, which
            // Dispose checks for.
            if (mDiffViewerContainer == null)
                return;

            mCloseButton = new Button();
            mCloseButton.Content = PlasticLocalization.GetString(PlasticLocalization.Name.Close);
            mCloseButton.HorizontalAlignment = HorizontalAlignment.Right;
            mCloseButton.Margin = new Thickness(4);
            mCloseButton.Click += CloseButton_Click;
            Children.Add(mCloseButton);
        }

        /// <summary>
        /// Incremented by every Load, ShowMessage and Dispose; a load's completion compares it with
        /// the number it started with.
        /// </summary>
        int mRequest;
        /// <summary>
        /// The path of the workspace file whose right side can be edited, or null when nothing
        /// shown is editable.
        /// </summary>
        string mEditedFile;
        /// <summary>
        /// The right text as last loaded or saved, used as the baseline for unsaved changes.
        /// </summary>
        string mSavedText;
        IAfterSaveChangesListener mAfterSaveChangesListener;
        IRunAfterSetDifferencesInfo mRunAfterSetDifferencesInfo;

        DiffControl mDiffControl;
        DiffContentControl mContentControl;
        TextBlock mMessage;
        Border mContentHost;
        Button mCloseButton;

        readonly bool mbShowTitles;
        readonly WorkspaceInfo mWkInfo;
        readonly DiffPanel.IDiffViewerContainer mDiffViewerContainer;
        readonly DiffViewManager mDiffViewManager;
    }
}
