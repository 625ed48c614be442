using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    /// <summary>
    /// The files that differ, in path order, each with what happened to it; selecting one tells
    /// the listener. The rows are the differences themselves, or diff rows with their mount.
    /// </summary>
    internal class DiffTreeView : ListBox
    {
        internal interface ISelectionListener
        {
            void OnSelectedDifferenceChanged(FileDifference difference);
        }

        internal FileDifference SelectedDifference { get { return ToDifference(SelectedItem); } }

        internal DiffTreeView(ISelectionListener listener)
        {
            mListener = listener;
            SelectionMode = SelectionMode.Single;
            ItemTemplate = new FuncDataTemplate<object>(
                (row, scope) => BuildRow(ToDifference(row)), true);
            SelectionChanged += (sender, e) => mListener.OnSelectedDifferenceChanged(SelectedDifference);
        }

        internal void SetDifferences(List<FileDifference> differences)
        {
            ItemsSource = differences;
            if (differences.Count > 0)
                SelectedIndex = 0;
        }

        internal void SetDiffs(List<ClientDiffInfo> diffs)
        {
            ItemsSource = diffs;
        }

        /// <summary>
        /// The selected diff row, or none.
        /// </summary>
        internal List<ClientDiffInfo> GetSelectedDiffs()
        {
            List<ClientDiffInfo> result = new List<ClientDiffInfo>();

            ClientDiffInfo selected = SelectedItem as ClientDiffInfo;
            if (selected != null)
                result.Add(selected);

            return result;
        }

        internal List<ClientDiffInfo> GetAllDiffs()
        {
            List<ClientDiffInfo> result = new List<ClientDiffInfo>();

            if (ItemsSource == null)
                return result;

            foreach (object row in ItemsSource)
            {
                if (row is ClientDiffInfo)
                    result.Add((ClientDiffInfo)row);
            }

            return result;
        }

        static FileDifference ToDifference(object row)
        {
            ClientDiffInfo diff = row as ClientDiffInfo;

            if (diff != null)
                return diff.DiffWithMount.Difference;

            return row as FileDifference;
        }

        static Control BuildRow(FileDifference difference)
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;
            result.Spacing = 10;

            if (difference == null)
                return result;

            TextBlock type = TextBlocks.CreateTextBlock(GetTypeText(difference.Type));
            type.MinWidth = 70;
            result.Children.Add(type);
            result.Children.Add(TextBlocks.CreateTextBlock(difference.Path));
            return result;
        }

        internal static string GetTypeText(FileDifference.DifferenceType type)
        {
            switch (type)
            {
                case FileDifference.DifferenceType.Added:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffAddedItem);
                case FileDifference.DifferenceType.Deleted:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffDeletedItem);
                default:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.DiffChangedItem);
            }
        }

        readonly ISelectionListener mListener;
    }
}
