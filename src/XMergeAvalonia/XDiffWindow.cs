using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using Codice.CM.Client.Differences;
using MergetoolGui;

namespace XMergeAvalonia
{
    /// <summary>
    /// The diff of two files, with buttons that go to the previous and next difference.
    /// </summary>
    internal class XDiffWindow : Window
    {
        internal TextDiffPanel DiffPanel { get { return mDiffPanel; } }

        internal XDiffWindow(
            string leftText, string leftName, string leftFile,
            string rightText, string rightName, string rightFile,
            ComparisonMethod comparisonMethod)
        {
            Title = MergetoolLocalization.GetString(
                MergetoolLocalization.Name.DiffWindowTitle, leftName, rightName);
            Width = 1100;
            Height = 700;

            mDiffPanel.SetTexts(
                leftText, leftName, leftFile, rightText, rightName, rightFile, comparisonMethod);

            Content = BuildComponents();
        }

        void GoToDifference(int index)
        {
            mDiffPanel.GoToDifference(index);

            mPreviousButton.IsEnabled = mDiffPanel.CurrentDifference > 0;
            mNextButton.IsEnabled = mDiffPanel.CurrentDifference < mDiffPanel.DifferencesCount - 1;
        }

        Control BuildComponents()
        {
            mPreviousButton = Buttons.CreateButton(MergetoolLocalization.GetString(
                MergetoolLocalization.Name.PreviousDifference));
            mNextButton = Buttons.CreateButton(MergetoolLocalization.GetString(
                MergetoolLocalization.Name.NextDifference));
            mPreviousButton.Click += PreviousButton_Click;
            mNextButton.Click += NextButton_Click;
            mPreviousButton.IsEnabled = false;
            mNextButton.IsEnabled = mDiffPanel.DifferencesCount > 0;

            TextBlock countTextBlock = TextBlocks.CreateTextBlock(MergetoolLocalization.GetString(
                MergetoolLocalization.Name.DifferencesCount, mDiffPanel.DifferencesCount));
            countTextBlock.VerticalAlignment = VerticalAlignment.Center;

            StackPanel toolbar = new StackPanel();
            toolbar.Orientation = Orientation.Horizontal;
            toolbar.Spacing = 5;
            toolbar.Margin = new Thickness(5);
            toolbar.Children.Add(countTextBlock);
            toolbar.Children.Add(mPreviousButton);
            toolbar.Children.Add(mNextButton);
            DockPanel.SetDock(toolbar, Dock.Top);

            DockPanel result = new DockPanel();
            result.Children.Add(toolbar);
            result.Children.Add(mDiffPanel);
            return result;
        }

        void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            GoToDifference(mDiffPanel.CurrentDifference - 1);
        }

        void NextButton_Click(object sender, RoutedEventArgs e)
        {
            GoToDifference(mDiffPanel.CurrentDifference + 1);
        }

        Button mPreviousButton;
        Button mNextButton;

        readonly TextDiffPanel mDiffPanel = new TextDiffPanel();
    }
}
