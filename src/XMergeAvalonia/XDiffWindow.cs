using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using AvaloniaEdit;

using AppUiFramework.ControlBuilder;
using Codice.CM.Client.Differences;
using MergetoolGui;
using PlasticAvalonia.Common.Avalonia;

namespace XMergeAvalonia
{
    /// <summary>
    /// Two texts side by side, the lines that differ painted on both, and buttons that go to the
    /// previous and next difference.
    /// </summary>
    internal class XDiffWindow : Window
    {
        internal int DifferencesCount { get { return mDifferences.Count; } }
        internal int CurrentDifference { get { return mCurrent; } }

        internal XDiffWindow(
            string leftText, string leftName, string leftFile,
            string rightText, string rightName, string rightFile,
            ComparisonMethod comparisonMethod)
        {
            Title = MergetoolLocalization.GetString(
                MergetoolLocalization.Name.DiffWindowTitle, leftName, rightName);
            Width = 1100;
            Height = 700;

            mDifferences = LineDifference.Calculate(
                TextLines.Split(leftText), TextLines.Split(rightText), comparisonMethod);

            mLeftEditor = DiffEditors.Create(leftText, leftFile, true, mLeftRenderer);
            mRightEditor = DiffEditors.Create(rightText, rightFile, true, mRightRenderer);
            SetRegions();

            Content = BuildComponents(leftName, rightName);
            TextEditorScrollSync.Join(mLeftEditor, mRightEditor);
        }

        internal void GoToDifference(int index)
        {
            if (index < 0 || index >= mDifferences.Count)
                return;

            mCurrent = index;
            mLeftRenderer.SetCurrentRegion(index);
            mRightRenderer.SetCurrentRegion(index);

            DiffEditors.ScrollToLine(mLeftEditor, mDifferences[index].LeftStart);
            DiffEditors.ScrollToLine(mRightEditor, mDifferences[index].RightStart);

            mLeftEditor.TextArea.TextView.InvalidateLayer(mLeftRenderer.Layer);
            mRightEditor.TextArea.TextView.InvalidateLayer(mRightRenderer.Layer);

            mPreviousButton.IsEnabled = index > 0;
            mNextButton.IsEnabled = index < mDifferences.Count - 1;
        }

        void SetRegions()
        {
            List<DiffLinesRenderer.Region> left = new List<DiffLinesRenderer.Region>();
            List<DiffLinesRenderer.Region> right = new List<DiffLinesRenderer.Region>();

            foreach (LineDifference difference in mDifferences)
            {
                Avalonia.Media.IBrush brush = GetBrush(difference.Type);
                left.Add(new DiffLinesRenderer.Region(difference.LeftStart, difference.LeftCount, brush));
                right.Add(new DiffLinesRenderer.Region(difference.RightStart, difference.RightCount, brush));
            }

            mLeftRenderer.SetRegions(left);
            mRightRenderer.SetRegions(right);
        }

        static Avalonia.Media.IBrush GetBrush(LineDifference.DifferenceType type)
        {
            switch (type)
            {
                case LineDifference.DifferenceType.Added:
                    return DiffEditors.AddedBrush;
                case LineDifference.DifferenceType.Deleted:
                    return DiffEditors.DeletedBrush;
                default:
                    return DiffEditors.ChangedBrush;
            }
        }

        Control BuildComponents(string leftName, string rightName)
        {
            mPreviousButton = Buttons.CreateButton(MergetoolLocalization.GetString(
                MergetoolLocalization.Name.PreviousDifference));
            mNextButton = Buttons.CreateButton(MergetoolLocalization.GetString(
                MergetoolLocalization.Name.NextDifference));
            mPreviousButton.Click += PreviousButton_Click;
            mNextButton.Click += NextButton_Click;
            mPreviousButton.IsEnabled = false;
            mNextButton.IsEnabled = mDifferences.Count > 0;

            TextBlock countTextBlock = TextBlocks.CreateTextBlock(MergetoolLocalization.GetString(
                MergetoolLocalization.Name.DifferencesCount, mDifferences.Count));
            countTextBlock.VerticalAlignment = VerticalAlignment.Center;

            StackPanel toolbar = new StackPanel();
            toolbar.Orientation = Orientation.Horizontal;
            toolbar.Spacing = 5;
            toolbar.Margin = new Thickness(5);
            toolbar.Children.Add(countTextBlock);
            toolbar.Children.Add(mPreviousButton);
            toolbar.Children.Add(mNextButton);
            DockPanel.SetDock(toolbar, Dock.Top);

            Grid editors = new Grid();
            editors.ColumnDefinitions = new ColumnDefinitions("*,4,*");
            Control left = DiffEditors.WithTitle(leftName, mLeftEditor);
            Control right = DiffEditors.WithTitle(rightName, mRightEditor);
            GridSplitter splitter = new GridSplitter();
            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(right, 2);
            editors.Children.Add(left);
            editors.Children.Add(splitter);
            editors.Children.Add(right);

            DockPanel result = new DockPanel();
            result.Children.Add(toolbar);
            result.Children.Add(editors);
            return result;
        }

        void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            GoToDifference(mCurrent - 1);
        }

        void NextButton_Click(object sender, RoutedEventArgs e)
        {
            GoToDifference(mCurrent + 1);
        }

        Button mPreviousButton;
        Button mNextButton;
        int mCurrent = -1;

        readonly List<LineDifference> mDifferences;
        readonly TextEditor mLeftEditor;
        readonly TextEditor mRightEditor;
        readonly DiffLinesRenderer mLeftRenderer = new DiffLinesRenderer();
        readonly DiffLinesRenderer mRightRenderer = new DiffLinesRenderer();
    }
}
