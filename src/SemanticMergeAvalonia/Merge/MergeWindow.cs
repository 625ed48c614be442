/*
 * Runs a semantic three-way merge on screen. The left side holds the conflicts and a summary of
 * the selected conflict's differences; the right side holds the source, base and destination
 * editors above the result editor, with the keep and save buttons in a toolbar. Each resolution
 * goes through ResolveConflict: the controller resolves, then Refresh rebuilds the list, the
 * counts and the result text from the controller, and the selection moves to the next unresolved
 * conflict. Selecting a conflict enables the buttons that apply and points each contributor editor
 * at its declaration. Saving is enabled only when no conflict is left, and a successful save
 * closes the window.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;

namespace SemanticMergeAvalonia.Merge
{
    /// <summary>
    /// Semantic merge of base, source and destination: the conflicts by declaration on the left,
    /// the three contributors and the result on the right. Each conflict is resolved by keeping
    /// one contributor's version; once none is left, the result can be saved.
    /// </summary>
    internal class MergeWindow : Window, IConflictResolver
    {
        internal ListBox ConflictsList { get { return mConflictsList; } }
        internal Button KeepSourceButton { get { return mKeepSourceButton; } }
        internal Button KeepDestinationButton { get { return mKeepDestinationButton; } }
        internal Button KeepBaseButton { get { return mKeepBaseButton; } }
        internal Button SaveButton { get { return mSaveButton; } }
        internal ContributorEditor ResultEditor { get { return mResultEditor; } }

        internal MergeWindow(MergeController mergeController)
        {
            mMergeController = mergeController;

            MergeSource source = mergeController.MergeSource;

            Title = SemanticLocalization.GetString(
                SemanticLocalization.Name.MergeWindowTitle,
                source.Files[Contributor.Source].SymbolicName,
                source.Files[Contributor.Destination].SymbolicName);
            Width = 1400;
            Height = 900;

            // BuildComponents must come first, since Refresh writes into the list, the count, the
            // result editor and the save button.
            BuildComponents(source);
            Refresh();

            // Selecting raises SelectionChanged, which enables the keep buttons and shows the
            // first conflict in the editors.
            if (mergeController.Conflicts.Count > 0)
                mConflictsList.SelectedIndex = 0;
        }

        void IConflictResolver.ResolveConflict(
            Conflict conflict,
            ResolveConflictAction action,
            params string[] renameParams)
        {
            mMergeController.ResolveConflict(conflict, action);

            // The index is read before Refresh, which replaces the list's items. It is then the
            // starting point for the search for the next unresolved conflict.
            int index = mConflictsList.SelectedIndex;
            Refresh();
            mConflictsList.SelectedIndex = GetNextUnresolved(index);
        }

        void ResolveCurrent(ResolveConflictAction action)
        {
            int index = mConflictsList.SelectedIndex;
            // Nothing is selected, so there is no conflict to resolve.
            if (index < 0)
                return;

            ((IConflictResolver)this).ResolveConflict(mMergeController.Conflicts[index], action);
        }

        void KeepSourceButton_Click(object sender, RoutedEventArgs e)
        {
            ResolveCurrent(ResolveConflictAction.KeepSource);
        }

        void KeepDestinationButton_Click(object sender, RoutedEventArgs e)
        {
            ResolveCurrent(ResolveConflictAction.KeepDestination);
        }

        void KeepBaseButton_Click(object sender, RoutedEventArgs e)
        {
            ResolveCurrent(ResolveConflictAction.KeepBase);
        }

        /// <summary>
        /// When the controller has no result file, the suggested name is the file name part of the
        /// first item contributor's destination path. For a destination path ending in
        /// "Program.cs", the picker suggests "Program.cs".
        /// </summary>
        async void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // An automatic merge may come with no result file: it's asked for.
            string resultFile = mMergeController.ResultFile ??
                await ((IGetResultFile)new GetResultFileDialog(this)).GetResultFile(
                    Path.GetFileName(mMergeController.SemanticToolInfo.ItemContributors[0].DstFile));

            // A cancelled picker leaves the window open and the merge unsaved.
            if (resultFile == null)
                return;

            // The window closes only after SaveResult returns, so an exception from it leaves the
            // window open.
            mMergeController.SaveResult(resultFile);
            Close();
        }

        void ConflictsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = mConflictsList.SelectedIndex;
            // A cleared selection gives -1: all three keep buttons are disabled, and the panels
            // keep what they last showed.
            bool hasConflict = index >= 0;

            mKeepSourceButton.IsEnabled = hasConflict;
            mKeepDestinationButton.IsEnabled = hasConflict;
            // Keeping the base is offered only when the conflict has a base declaration. The index
            // check comes first, so no conflict is read for -1.
            mKeepBaseButton.IsEnabled = hasConflict && mMergeController.Conflicts[index].Base != null;

            if (!hasConflict)
                return;

            Conflict conflict = mMergeController.Conflicts[index];
            // What the source and the destination versions differ in, line by line.
            mConflictDifferencesBlock.Text = string.Join("\n",
                mMergeController.GetConflictDifferences(conflict).Where(l => !l.StartsWith("  ")));
            // Each editor selects and scrolls to its own version of the declaration. A null base
            // clears the base editor's selection instead.
            mSourceEditor.GoToDeclaration(conflict.Src);
            mBaseEditor.GoToDeclaration(conflict.Base);
            mDestinationEditor.GoToDeclaration(conflict.Dst);
        }

        void Refresh()
        {
            // A new list of items is built on each call, so a resolution shows at once. Resolved
            // conflicts get no background and unresolved ones get the conflict color.
            mConflictsList.ItemsSource = mMergeController.Conflicts.Select(c => new ListBoxItem
            {
                Content = GetText(c),
                Background = c.IsResolved ? null : new SolidColorBrush(mMergeController.Colors.ConflictColor)
            }).ToList();

            // Shows the total number of conflicts and the number still unresolved.
            mCountBlock.Text = SemanticLocalization.GetString(
                SemanticLocalization.Name.ConflictsCount,
                mMergeController.Conflicts.Count,
                mMergeController.UnresolvedConflictsCount);

            // The result text is taken again from the controller after every resolution.
            mResultEditor.SetText(mMergeController.GetResult());
            // Save stays disabled while any conflict is unresolved.
            mSaveButton.IsEnabled = mMergeController.UnresolvedConflictsCount == 0;
        }

        /// <summary>
        /// Looks forward from the given index and wraps around, trying the given index itself last.
        /// With four conflicts, index 2 and only conflict 1 unresolved, it tries 3, then 0, then 1,
        /// and returns 1. When all are resolved, or the list is empty, it returns the given index.
        /// </summary>
        int GetNextUnresolved(int index)
        {
            List<Conflict> conflicts = mMergeController.Conflicts;
            for (int i = 1; i <= conflicts.Count; i++)
            {
                int candidate = (index + i) % conflicts.Count;
                if (!conflicts[candidate].IsResolved)
                    return candidate;
            }
            return index;
        }

        /// <summary>
        /// Kind, declaration type and full name, followed by the unresolved mark or by the label of
        /// the button whose action resolved the conflict. Resolution is read only for resolved
        /// conflicts.
        /// </summary>
        static string GetText(Conflict conflict)
        {
            string text = string.Format("{0}: {1} {2}",
                conflict.Kind, conflict.Declaration.Type, conflict.Declaration.FullName);

            if (!conflict.IsResolved)
                return string.Format("{0} ({1})", text,
                    SemanticLocalization.GetString(SemanticLocalization.Name.Unresolved));

            return string.Format("{0} ({1})", text, GetActionText(conflict.Resolution.Value));
        }

        /// <summary>
        /// Reuses the keep buttons' labels. KeepDestination and any other action fall to the
        /// default case.
        /// </summary>
        static string GetActionText(ResolveConflictAction action)
        {
            switch (action)
            {
                case ResolveConflictAction.KeepSource:
                    return SemanticLocalization.GetString(SemanticLocalization.Name.KeepSourceButton);
                case ResolveConflictAction.KeepBase:
                    return SemanticLocalization.GetString(SemanticLocalization.Name.KeepBaseButton);
                default:
                    return SemanticLocalization.GetString(SemanticLocalization.Name.KeepDestinationButton);
            }
        }

        /// <summary>
        /// The click handlers go through the exceptions catcher, while the list's SelectionChanged
        /// handler is attached directly.
        /// </summary>
        void BuildComponents(MergeSource source)
        {
            mKeepSourceButton = Buttons.CreateButton(
                SemanticLocalization.GetString(SemanticLocalization.Name.KeepSourceButton));
            mKeepDestinationButton = Buttons.CreateButton(
                SemanticLocalization.GetString(SemanticLocalization.Name.KeepDestinationButton));
            mKeepBaseButton = Buttons.CreateButton(
                SemanticLocalization.GetString(SemanticLocalization.Name.KeepBaseButton));
            mSaveButton = Buttons.CreatePrimaryButton(
                SemanticLocalization.GetString(SemanticLocalization.Name.SaveAndExitButton));

            mEventExceptionsCatcher.SetClickEvent(mKeepSourceButton, KeepSourceButton_Click);
            mEventExceptionsCatcher.SetClickEvent(mKeepDestinationButton, KeepDestinationButton_Click);
            mEventExceptionsCatcher.SetClickEvent(mKeepBaseButton, KeepBaseButton_Click);
            mEventExceptionsCatcher.SetClickEvent(mSaveButton, SaveButton_Click);

            mCountBlock = TextBlocks.CreateTextBlock();

            StackPanel toolbar = new StackPanel();
            toolbar.Orientation = Orientation.Horizontal;
            toolbar.Spacing = 8;
            toolbar.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;
            toolbar.Children.Add(mCountBlock);
            toolbar.Children.Add(mKeepSourceButton);
            toolbar.Children.Add(mKeepDestinationButton);
            toolbar.Children.Add(mKeepBaseButton);
            toolbar.Children.Add(mSaveButton);

            mConflictsList = new ListBox();
            mConflictsList.SelectionChanged += ConflictsList_SelectionChanged;

            mConflictDifferencesBlock = TextBlocks.CreateSelectableTextBlock();
            mConflictDifferencesBlock.FontFamily = new FontFamily("monospace");
            mConflictDifferencesBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;

            DockPanel conflictsPanel = new DockPanel();
            // The differences block docks at the bottom, and the scrolled list, added last, fills
            // the space above it.
            DockPanel.SetDock(mConflictDifferencesBlock, Avalonia.Controls.Dock.Bottom);
            conflictsPanel.Children.Add(mConflictDifferencesBlock);
            conflictsPanel.Children.Add(new ScrollViewer { Content = mConflictsList });

            mSourceEditor = new ContributorEditor(SemanticLocalization.GetString(
                SemanticLocalization.Name.SourceHeader, source.Files[Contributor.Source].SymbolicName),
                source.Files[Contributor.Source].Text);
            mBaseEditor = new ContributorEditor(SemanticLocalization.GetString(
                SemanticLocalization.Name.BaseHeader, source.Files[Contributor.Base].SymbolicName),
                source.Files[Contributor.Base].Text);
            mDestinationEditor = new ContributorEditor(SemanticLocalization.GetString(
                SemanticLocalization.Name.DestinationHeader, source.Files[Contributor.Destination].SymbolicName),
                source.Files[Contributor.Destination].Text);
            mResultEditor = new ContributorEditor(
                SemanticLocalization.GetString(SemanticLocalization.Name.ResultHeader), string.Empty);

            // Three equal columns with 4-pixel splitters between them, and two equal rows with a
            // 4-pixel splitter row between them.
            Grid contributors = new Grid();
            contributors.ColumnDefinitions = new ColumnDefinitions("*,4,*,4,*");
            contributors.RowDefinitions = new RowDefinitions("*,4,*");
            AddToGrid(contributors, mSourceEditor, 0, 0);
            AddToGrid(contributors, Splitters.CreateVerticalSplitter(), 0, 1);
            AddToGrid(contributors, mBaseEditor, 0, 2);
            AddToGrid(contributors, Splitters.CreateVerticalSplitter(), 0, 3);
            AddToGrid(contributors, mDestinationEditor, 0, 4);
            AddToGrid(contributors, Splitters.CreateHorizontalSplitter(), 1, 0);
            // The last child is the horizontal splitter just added. Spanning all five columns lets
            // it resize the two rows across the full width.
            Grid.SetColumnSpan(contributors.Children[contributors.Children.Count - 1], 5);
            AddToGrid(contributors, mResultEditor, 2, 0);
            // The result editor spans the whole bottom row under the three contributors.
            Grid.SetColumnSpan(mResultEditor, 5);

            Grid grid = new Grid();
            // A 320-pixel conflicts column, a 4-pixel splitter, and the contributors grid taking
            // the rest.
            grid.ColumnDefinitions = new ColumnDefinitions("320,4,*");
            AddToGrid(grid, conflictsPanel, 0, 0);
            AddToGrid(grid, Splitters.CreateVerticalSplitter(), 0, 1);
            AddToGrid(grid, contributors, 0, 2);

            DockPanel root = new DockPanel();
            // The toolbar docks on top, and the grid, added last, fills the rest of the window.
            DockPanel.SetDock(toolbar, Avalonia.Controls.Dock.Top);
            root.Children.Add(toolbar);
            root.Children.Add(grid);

            Content = root;
        }

        static void AddToGrid(Grid grid, Control control, int row, int column)
        {
            Grid.SetRow(control, row);
            Grid.SetColumn(control, column);
            grid.Children.Add(control);
        }

        ListBox mConflictsList;
        SelectableTextBlock mConflictDifferencesBlock;
        TextBlock mCountBlock;
        Button mKeepSourceButton;
        Button mKeepDestinationButton;
        Button mKeepBaseButton;
        Button mSaveButton;
        ContributorEditor mSourceEditor;
        ContributorEditor mBaseEditor;
        ContributorEditor mDestinationEditor;
        ContributorEditor mResultEditor;

        readonly MergeController mMergeController;
        /// <summary>
        /// Holds the click registrations of the four toolbar buttons.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
