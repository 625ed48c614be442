/*
 * Builds and runs the right-click menu for an annotated text view. The constructor creates every
 * item once and routes each click through an exception-catching helper. It also hooks the editor's
 * key-down event so the menu's shortcuts work while the menu is closed. Callers set the current
 * line and path with UpdateAnnotatedLine; Popup then refreshes headers and enabled states from
 * that state before opening. Annotate actions go to the view operations object, selection diffs go
 * to the merge-tool editor operations, and Copy, Go to line and Select all act on the main editor,
 * while Find acts on the data editor. Dispose removes every handler registered here.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using CM = Codice.CM.Common;
using Prefs = Codice.CM.Common.Preferences;
using DiffAvalonia;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Annotate;
using AppUiFramework;
using Codice.CM.Common.Serialization;
using Codice.Client.Commands;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Gui;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using AvaloniaEdit;

namespace PlasticAvalonia.WorkspaceWindow.Views.Annotate
{
    /// <summary>
    /// One instance owns one ContextMenu for the life of the view, so Dispose must be called to
    /// release the handlers it attached to the editor and menu items.
    /// </summary>
    internal class AnnotateTextViewContextMenu
    {
        /// <summary>
        /// Assigned by BuildComponents during construction, so it is set as soon as the constructor
        /// returns.
        /// </summary>
        internal ContextMenu Menu { get { return mMenu; } }

        internal AnnotateTextViewContextMenu(
            Window parent,
            TextEditor textEditor,
            TextEditor dataTextEditor,
            AnnotateMetadataOptions options,
            IAnnotateViewMenuOperations annotateViewMenuOperations,
            IAnnotateMetadataOptionsListener metadataOptionsListener,
            MergetoolGui.ITextEditorOperations textEditorOperations,
            IRefreshView refreshView)
        {
            mTextEditor = textEditor;
            mAnnotateViewMenuOperations = annotateViewMenuOperations;
            // Created before BuildComponents runs, because CreateAnnotateOptionsSubmenu reads this
            // field to fill the Options submenu.
            mOptionsSubMenu = new AnnotateMetadataOptionsMenu(metadataOptionsListener);

            mTextEditorOperations = textEditorOperations;
            mRefreshView = refreshView;

            // Serves Copy, Go to line and Select all, which act on the main editor.
            mTextEditorMenuOperations = new TextEditorMenuOperations(
                parent, textEditor);

            // A second operations object bound to the data editor; only Find uses it.
            mDataTextEditorMenuOperations = new TextEditorMenuOperations(
                parent, dataTextEditor);

            // Runs after all injected fields are set, since the click handlers it registers read
            // them.
            BuildComponents(options);

            // The key-down hook lets a key combination assigned to a menu item fire that item
            // without the menu being open.
            mEventExceptionsCatcher.SetKeyDownEvent(mTextEditor,
                TextEditor_KeyDown);
        }

        /// <summary>
        /// Only stores the values; nothing is redrawn until the next Popup reads them through
        /// UpdateMenuItems.
        /// </summary>
        internal void UpdateAnnotatedLine(AnnotatedLine line, string cmPath)
        {
            mAnnotatedLine = line;
            mCmPath = cmPath;
        }

        internal void Popup(Control control, Point position)
        {
            // Refreshing first makes the headers and enabled flags match the line set by the
            // latest UpdateAnnotatedLine call.
            UpdateMenuItems();

            // A 1x1 rectangle at the given point anchors the menu at that spot relative to the
            // control.
            mMenu.PlacementRect = new Rect(position, new Size(1, 1));
            mMenu.Open(control);
        }

        /// <summary>
        /// Each Unset call passes the same handler that BuildComponents or the constructor set, so
        /// the catcher can match and remove it.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetKeyDownEvent(mTextEditor,
                TextEditor_KeyDown);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffBranchMenuItem, DiffBranchMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffChangesetMenuItem, DiffChangesetMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mAnnotateParentRevisionMenuItem, AnnotateParentRevisionMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mAnnotateParentChangesetMenuItem, AnnotateParentChangesetMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mShowSemanticHistoryMenuItem, ShowSemanticHistoryMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mAddDiffSelectionMenuItem, AddDiffSelectionMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffWithPreviousSelectionMenuItem, DiffWithPreviousSelectionMenuItem_Click);

            // The Options submenu items are built and wired by mOptionsSubMenu, so that object
            // releases them itself.
            mOptionsSubMenu.DisposeMenuItems();

            mEventExceptionsCatcher.UnsetClickEvent(
                mCopyMenuItem, CopyMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mGoToLineMenuItem, GoToLineMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mFindMenuItem, FindMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mSelectAllMenuItem, SelectAllMenuItem_Click);
        }

        /// <summary>
        /// Headers were built with empty names at construction; here the branch and changeset names
        /// of the current line are inserted, and each item is enabled or disabled for the current
        /// line, path, selection and editor state.
        /// </summary>
        void UpdateMenuItems()
        {
            string changesetName = AnnotateMenuOperations
                .GetChangesetName(mAnnotatedLine);
            string branchName = AnnotateBranchName
                .GetBranchName(mAnnotatedLine);

            // The same changeset name fills both the Diff changeset and the Annotate parent
            // changeset headers.
            mDiffBranchMenuItem.Header = PlasticLocalization
                .GetString(PlasticLocalization.Name.AnnotateContextMenuDiffBranch, branchName);
            mDiffChangesetMenuItem.Header = PlasticLocalization
                .GetString(PlasticLocalization.Name.AnnotateContextMenuDiffChangeset, changesetName);
            mAnnotateParentChangesetMenuItem.Header = PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateContextMenuAnnotateParentChangeset, changesetName);

            bool bIsTextSelected =
                mTextEditorOperations.HasSelectedText();

            bool bIsPreviousSelectionAvailable =
                mTextEditorOperations.ExistsPreviousSelection();

            // Both diff items share a single rule, so they are always enabled or disabled
            // together.
            mDiffBranchMenuItem.IsEnabled =
                AnnotateMenuOperations.IsDiffMenuEnabled(mAnnotatedLine);
            mDiffChangesetMenuItem.IsEnabled =
                AnnotateMenuOperations.IsDiffMenuEnabled(mAnnotatedLine);

            mAnnotateParentChangesetMenuItem.IsEnabled =
                AnnotateMenuOperations.IsAnnotateParentChangesetMenuEnabled(mAnnotatedLine);

            // Unlike the other annotate checks, this one also depends on the item path, not just
            // the line.
            mShowSemanticHistoryMenuItem.IsEnabled =
                AnnotateMenuOperations.IsShowSemanticHistoryMenuEnabled(mAnnotatedLine, mCmPath);

            // Adding to the diff selection needs only a current selection.
            mAddDiffSelectionMenuItem.IsEnabled = bIsTextSelected;
            // Needs both a stored earlier selection and a current one; for example, with text
            // selected but nothing added before, this stays disabled.
            mDiffWithPreviousSelectionMenuItem.IsEnabled =
                bIsPreviousSelectionAvailable && bIsTextSelected;

            mCopyMenuItem.IsEnabled = mTextEditor.CanCopy;

            // Go to line needs no selection or content check, so it is always enabled.
            mGoToLineMenuItem.IsEnabled = true;

            mFindMenuItem.IsEnabled = mTextEditor.CanSearch;
            mSelectAllMenuItem.IsEnabled = mTextEditor.CanSelectAll;
        }

        void DiffBranchMenuItem_Click(object sender, EventArgs e)
        {
            // The refresh object is passed along, unlike the other annotate actions, which take no
            // arguments.
            mAnnotateViewMenuOperations.DiffBranch(mRefreshView);
        }

        void DiffChangesetMenuItem_Click(object sender, EventArgs e)
        {
            mAnnotateViewMenuOperations.DiffChangeset(mRefreshView);
        }

        void AnnotateParentRevisionMenuItem_Click(
            object sender, EventArgs e)
        {
            mAnnotateViewMenuOperations.AnnotateParentRevision();
        }

        void AnnotateParentChangesetMenuItem_Click(
            object sender, EventArgs e)
        {
            mAnnotateViewMenuOperations.AnnotateParentChangeset();
        }

        void ShowSemanticHistoryMenuItem_Click(object sender, EventArgs e)
        {
            mAnnotateViewMenuOperations.ShowSemanticHistory();
        }

        void AddDiffSelectionMenuItem_Click(object sender, EventArgs e)
        {
            mTextEditorOperations.AddSelectedTextToDiffSelection();
        }

        void DiffWithPreviousSelectionMenuItem_Click(object sender, EventArgs e)
        {
            // A new configuration object is created on each click and handed to the diff call.
            mTextEditorOperations.DiffSelectedTextWithPreviousSelection(
                new SaveGuiClientConfig());
        }

        void CopyMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mTextEditorMenuOperations.Copy();
        }

        void GoToLineMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mTextEditorMenuOperations.GoToLine();
        }

        void FindMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Find is sent to the data editor, not the main editor that Copy and Select all use.
            mDataTextEditorMenuOperations.Find();
        }

        void SelectAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            mTextEditorMenuOperations.SelectAll();
        }

        void TextEditor_KeyDown(object sender, KeyEventArgs e)
        {
            // The event is marked handled only when the helper returns true; otherwise the key
            // keeps routing to the editor.
            e.Handled = ProcessMenuShortcut.ForKeyEvent(mMenu, e);
        }

        /// <summary>
        /// Creates each item, registers its click handler through the catcher, then arranges the
        /// items into groups split by separators.
        /// </summary>
        void BuildComponents(AnnotateMetadataOptions options)
        {
            // string.Empty fills the name slot until UpdateMenuItems replaces it with the real
            // branch name.
            mDiffBranchMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateContextMenuDiffBranch, string.Empty));
            mEventExceptionsCatcher.SetClickEvent(mDiffBranchMenuItem, DiffBranchMenuItem_Click);

            mDiffChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateContextMenuDiffChangeset, string.Empty));
            mEventExceptionsCatcher.SetClickEvent(mDiffChangesetMenuItem, DiffChangesetMenuItem_Click);

            mAnnotateParentRevisionMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateContextMenuAnnotateParentRevision));
            mEventExceptionsCatcher.SetClickEvent(mAnnotateParentRevisionMenuItem,
                AnnotateParentRevisionMenuItem_Click);

            // Same placeholder approach as the diff items; the changeset name is filled in at
            // popup time.
            mAnnotateParentChangesetMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateContextMenuAnnotateParentChangeset, string.Empty));
            mEventExceptionsCatcher.SetClickEvent(mAnnotateParentChangesetMenuItem,
                AnnotateParentChangesetMenuItem_Click);

            mShowSemanticHistoryMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateContextMenuShowSemanticHistory));
            mEventExceptionsCatcher.SetClickEvent(mShowSemanticHistoryMenuItem,
                ShowSemanticHistoryMenuItem_Click);

            // These two labels come from the merge-tool localization, not the annotate strings.
            mAddDiffSelectionMenuItem = MenuBuilder.BuildMenuItem(MergetoolGui.MergetoolLocalization.GetString(
                MergetoolGui.MergetoolLocalization.Name.AddSelectedTextToDiffSelection));
            mEventExceptionsCatcher.SetClickEvent(mAddDiffSelectionMenuItem,
                AddDiffSelectionMenuItem_Click);

            mDiffWithPreviousSelectionMenuItem = MenuBuilder.BuildMenuItem(MergetoolGui.MergetoolLocalization.GetString(
                MergetoolGui.MergetoolLocalization.Name.DiffSelectedTextWithPreviousSelection));
            mEventExceptionsCatcher.SetClickEvent(mDiffWithPreviousSelectionMenuItem,
                DiffWithPreviousSelectionMenuItem_Click);

            // Standard editor items are built by a shared helper, but their clicks are still wired
            // here so they act on this view's editors.
            mCopyMenuItem = TextEditorContextMenu.BuildCopyMenuItem();
            mEventExceptionsCatcher.SetClickEvent(mCopyMenuItem, CopyMenuItem_Click);

            mGoToLineMenuItem = TextEditorContextMenu.BuildGoToLineMenuItem();
            mEventExceptionsCatcher.SetClickEvent(mGoToLineMenuItem,
                GoToLineMenuItem_Click);

            mFindMenuItem = TextEditorContextMenu.BuildFindMenuItem();
            mEventExceptionsCatcher.SetClickEvent(mFindMenuItem, FindMenuItem_Click);

            mSelectAllMenuItem = TextEditorContextMenu.BuildSelectAllMenuItem();
            mEventExceptionsCatcher.SetClickEvent(mSelectAllMenuItem,
                SelectAllMenuItem_Click);

            // List order is display order: diffs, annotate navigation, selection diffs, options,
            // copy, navigation and search, then select all.
            List<Control> menuItems = new List<Control>();
            menuItems.Add(mDiffBranchMenuItem);
            menuItems.Add(mDiffChangesetMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mAnnotateParentRevisionMenuItem);
            menuItems.Add(mAnnotateParentChangesetMenuItem);
            menuItems.Add(mShowSemanticHistoryMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mAddDiffSelectionMenuItem);
            menuItems.Add(mDiffWithPreviousSelectionMenuItem);
            menuItems.Add(new Separator());
            // The Options submenu is built inline, so its item is created here rather than in the
            // block above.
            menuItems.Add(CreateAnnotateOptionsSubmenu(options));
            menuItems.Add(new Separator());
            menuItems.Add(mCopyMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mGoToLineMenuItem);
            menuItems.Add(mFindMenuItem);
            menuItems.Add(new Separator());
            menuItems.Add(mSelectAllMenuItem);

            mMenu = MenuBuilder.BuildMenu(menuItems);
        }

        MenuItem CreateAnnotateOptionsSubmenu(AnnotateMetadataOptions options)
        {
            mAnnotateOptionsMenuItem = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.AnnotateContextMenuOptions));
            // The submenu's children come from mOptionsSubMenu, which starts from the given
            // options.
            mAnnotateOptionsMenuItem.ItemsSource = mOptionsSubMenu.BuildMenuItems(options);
            return mAnnotateOptionsMenuItem;
        }

        /// <summary>
        /// Wraps every handler this class registers; each Set call has a matching Unset in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        ContextMenu mMenu;
        MenuItem mDiffBranchMenuItem;
        MenuItem mDiffChangesetMenuItem;
        MenuItem mAnnotateParentRevisionMenuItem;
        MenuItem mAnnotateParentChangesetMenuItem;
        MenuItem mShowSemanticHistoryMenuItem;
        MenuItem mAddDiffSelectionMenuItem;
        MenuItem mDiffWithPreviousSelectionMenuItem;
        MenuItem mAnnotateOptionsMenuItem;
        AnnotateMetadataOptionsMenu mOptionsSubMenu;
        MenuItem mCopyMenuItem;
        MenuItem mGoToLineMenuItem;
        MenuItem mFindMenuItem;
        MenuItem mSelectAllMenuItem;

        /// <summary>
        /// Current line and path, written by UpdateAnnotatedLine and read only when the menu
        /// refreshes.
        /// </summary>
        AnnotatedLine mAnnotatedLine;
        string mCmPath;

        readonly TextEditorMenuOperations mTextEditorMenuOperations;
        readonly TextEditorMenuOperations mDataTextEditorMenuOperations;
        readonly TextEditor mTextEditor;

        readonly IAnnotateViewMenuOperations mAnnotateViewMenuOperations;
        readonly MergetoolGui.ITextEditorOperations mTextEditorOperations;
        readonly IRefreshView mRefreshView;
    }
}
