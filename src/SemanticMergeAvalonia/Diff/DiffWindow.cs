/*
 * Shows a semantic diff between a source and a destination file: a list of differences, colored by
 * kind, beside two read-only editors. Selecting a list entry looks up the difference at the same
 * index in the controller's diff info. Its source and destination declarations then go to the left
 * and right editors through the file-navigator interface. The list is built once in the
 * constructor and its first entry is selected, so both editors open on the first difference.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Tree;

using SemanticMergeAvalonia.Merge;

namespace SemanticMergeAvalonia.Diff
{
    /// <summary>
    /// Semantic diff of two files: the declarations added, deleted, changed and moved on the left,
    /// both files on the right; picking a difference shows its declaration in both files.
    /// </summary>
    internal class DiffWindow : Window, IFileNavigator
    {
        internal ListBox DifferencesList { get { return mDifferencesList; } }
        internal ContributorEditor LeftEditor { get { return mLeftEditor; } }
        internal ContributorEditor RightEditor { get { return mRightEditor; } }

        internal DiffWindow(DiffController diffController)
        {
            mDiffController = diffController;

            ContributorFile left = diffController.MergeSource.Files[Contributor.Source];
            ContributorFile right = diffController.MergeSource.Files[Contributor.Destination];

            Title = SemanticLocalization.GetString(
                SemanticLocalization.Name.DiffWindowTitle, left.SymbolicName, right.SymbolicName);
            Width = 1200;
            Height = 800;

            // The controls must exist before the selection below, because selecting raises
            // SelectionChanged, which uses the list and both editors.
            BuildComponents(left, right, diffController.DiffInfo.Differences);

            if (diffController.DiffInfo.Differences.Count > 0)
                mDifferencesList.SelectedIndex = 0;
        }

        void IFileNavigator.GoToDeclarationOnLeft(Declaration declaration)
        {
            mLeftEditor.GoToDeclaration(declaration);
        }

        void IFileNavigator.GoToDeclarationOnRight(Declaration declaration)
        {
            mRightEditor.GoToDeclaration(declaration);
        }

        void DifferencesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = mDifferencesList.SelectedIndex;
            // A cleared selection gives -1, which would be out of range for the differences list.
            if (index < 0)
                return;

            // The list entries are built in the same order as the differences, so the selected
            // index is also the difference's index.
            Difference difference = mDiffController.DiffInfo.Differences[index];

            ((IFileNavigator)this).GoToDeclarationOnLeft(difference.Src);
            ((IFileNavigator)this).GoToDeclarationOnRight(difference.Dst);
        }

        void BuildComponents(ContributorFile left, ContributorFile right, List<Difference> differences)
        {
            mDifferencesList = new ListBox();
            // Each entry takes its text and its background color from the difference's kind. The
            // colors come from the shared color configuration.
            mDifferencesList.ItemsSource = differences.Select(d => new ListBoxItem
            {
                Content = GetText(d),
                Background = new SolidColorBrush(GetColor(d, ColorConfiguration.Value))
            }).ToList();
            mDifferencesList.SelectionChanged += DifferencesList_SelectionChanged;

            TextBlock countBlock = TextBlocks.CreateTextBlock(SemanticLocalization.GetString(
                SemanticLocalization.Name.DifferencesCount, differences.Count));
            countBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;

            DockPanel differencesPanel = new DockPanel();
            DockPanel.SetDock(countBlock, Avalonia.Controls.Dock.Top);
            differencesPanel.Children.Add(countBlock);
            // The count stays on top and the scrolled list, added last, fills the rest of the
            // panel.
            differencesPanel.Children.Add(new ScrollViewer { Content = mDifferencesList });

            mLeftEditor = new ContributorEditor(left.SymbolicName, left.Text);
            mRightEditor = new ContributorEditor(right.SymbolicName, right.Text);

            Grid grid = new Grid();
            // A 300-pixel list, two 4-pixel splitters, and the two editors sharing the remaining
            // width equally.
            grid.ColumnDefinitions = new ColumnDefinitions("300,4,*,4,*");
            AddToGrid(grid, differencesPanel, 0);
            AddToGrid(grid, Splitters.CreateVerticalSplitter(), 1);
            AddToGrid(grid, mLeftEditor, 2);
            AddToGrid(grid, Splitters.CreateVerticalSplitter(), 3);
            AddToGrid(grid, mRightEditor, 4);

            Content = grid;
        }

        static void AddToGrid(Grid grid, Control control, int column)
        {
            Grid.SetColumn(control, column);
            grid.Children.Add(control);
        }

        /// <summary>
        /// The kind is checked in the order added, deleted, moved, and any other difference is
        /// described as changed. A move names the declaration by its short name, together with the
        /// containers it moved from and to. The other kinds use the full name.
        /// </summary>
        internal static string GetText(Difference difference)
        {
            Declaration declaration = difference.Declaration;

            if (difference is DiffAdded)
                return SemanticLocalization.GetString(
                    SemanticLocalization.Name.DifferenceAdded, declaration.Type, declaration.FullName);

            if (difference is DiffDeleted)
                return SemanticLocalization.GetString(
                    SemanticLocalization.Name.DifferenceDeleted, declaration.Type, declaration.FullName);

            if (difference is DiffMoved)
                return SemanticLocalization.GetString(
                    SemanticLocalization.Name.DifferenceMoved,
                    declaration.Type,
                    declaration.Name,
                    GetContainerName(difference.Src),
                    GetContainerName(difference.Dst));

            return SemanticLocalization.GetString(
                SemanticLocalization.Name.DifferenceChanged, declaration.Type, declaration.FullName);
        }

        /// <summary>
        /// Checks the kinds in the same order as GetText, so an entry's text and color always agree
        /// on its kind.
        /// </summary>
        static Color GetColor(Difference difference, ColorConfiguration colors)
        {
            if (difference is DiffAdded)
                return colors.AddedColor;
            if (difference is DiffDeleted)
                return colors.DeletedColor;
            if (difference is DiffMoved)
                return colors.MovedColor;
            return colors.ChangedColor;
        }

        /// <summary>
        /// Gives "/" when the declaration has no parent or its parent has no parent of its own;
        /// otherwise gives the parent's full name. In a tree root &gt; A &gt; B, B gives A's full
        /// name and A gives "/".
        /// </summary>
        static string GetContainerName(Declaration declaration)
        {
            return declaration.Parent == null || declaration.Parent.Parent == null ?
                "/" : declaration.Parent.FullName;
        }

        /// <summary>
        /// Set in BuildComponents, which the constructor calls, and not replaced afterwards.
        /// </summary>
        ListBox mDifferencesList;
        ContributorEditor mLeftEditor;
        ContributorEditor mRightEditor;

        readonly DiffController mDiffController;
    }
}
