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
    /// the listener.
    /// </summary>
    internal class DiffTreeView : ListBox
    {
        internal interface ISelectionListener
        {
            void OnSelectedDifferenceChanged(FileDifference difference);
        }

        internal FileDifference SelectedDifference { get { return SelectedItem as FileDifference; } }

        internal DiffTreeView(ISelectionListener listener)
        {
            mListener = listener;
            SelectionMode = SelectionMode.Single;
            ItemTemplate = new FuncDataTemplate<FileDifference>(
                (difference, scope) => BuildRow(difference), true);
            SelectionChanged += (sender, e) => mListener.OnSelectedDifferenceChanged(SelectedDifference);
        }

        internal void SetDifferences(List<FileDifference> differences)
        {
            ItemsSource = differences;
            if (differences.Count > 0)
                SelectedIndex = 0;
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
