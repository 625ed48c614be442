/*
 * Shows the diff of two texts in a window, with buttons that step through the differences. The
 * constructor computes the diff before building the toolbar, so the count text and the first
 * button states reflect it. No difference is current at first: Previous is disabled and Next is
 * enabled when there is at least one difference, and the first Next goes to index 0.
 * SetOpenChangesetAction is optional, runs after construction, and adds buttons to the toolbar
 * built here.
 */
using System;
using System.Text.RegularExpressions;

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

            // This must come before BuildComponents, which reads DifferencesCount.
            mDiffPanel.SetTexts(
                leftText, leftName, leftFile, rightText, rightName, rightFile, comparisonMethod);

            mLeftName = leftName;
            mRightName = rightName;

            Content = BuildComponents();
        }

        /// <summary>
        /// A side named after a changeset ("path@cs:12") gets a button that opens that
        /// changeset's diff.
        /// </summary>
        internal void SetOpenChangesetAction(Action<long> openChangeset)
        {
            // Each side is checked on its own, so both sides can add a button; calling this again
            // adds more buttons.
            foreach (string name in new string[] { mLeftName, mRightName })
            {
                // For example, "src/a.cs@cs:12" captures 12, while "a@cs:12x" does not match
                // because the pattern is anchored at the end. A null name is matched as empty and
                // is skipped.
                Match match = CHANGESET_NAME.Match(name ?? string.Empty);

                if (!match.Success)
                    continue;

                // The digit run is unbounded, so a number too large for a long makes long.Parse
                // throw.
                long changesetId = long.Parse(match.Groups[1].Value);
                Button button = Buttons.CreateButton(PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.DiffChangesetTitle, changesetId));
                // changesetId is declared inside the loop body, so each button's lambda captures
                // its own id.
                button.Click += (sender, e) => openChangeset(changesetId);
                mToolbar.Children.Add(button);
            }
        }

        void GoToDifference(int index)
        {
            mDiffPanel.GoToDifference(index);

            // Recomputed from the panel after the move. With 3 differences, current 0 disables
            // Previous, and current 2 disables Next. An ignored index leaves the states as they
            // were.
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
            // The current index starts at -1, so Next leads to index 0 whenever any difference
            // exists.
            mNextButton.IsEnabled = mDiffPanel.DifferencesCount > 0;

            TextBlock countTextBlock = TextBlocks.CreateTextBlock(MergetoolLocalization.GetString(
                MergetoolLocalization.Name.DifferencesCount, mDiffPanel.DifferencesCount));
            countTextBlock.VerticalAlignment = VerticalAlignment.Center;

            mToolbar = new StackPanel();
            mToolbar.Orientation = Orientation.Horizontal;
            mToolbar.Spacing = 5;
            mToolbar.Margin = new Thickness(5);
            mToolbar.Children.Add(countTextBlock);
            mToolbar.Children.Add(mPreviousButton);
            mToolbar.Children.Add(mNextButton);
            DockPanel.SetDock(mToolbar, Dock.Top);

            DockPanel result = new DockPanel();
            // The toolbar is docked on top and added first, so the diff panel, added last, fills
            // the rest of the window.
            result.Children.Add(mToolbar);
            result.Children.Add(mDiffPanel);
            return result;
        }

        void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            // From index 0 this asks for -1, which the panel ignores; the button is disabled there
            // anyway.
            GoToDifference(mDiffPanel.CurrentDifference - 1);
        }

        void NextButton_Click(object sender, RoutedEventArgs e)
        {
            GoToDifference(mDiffPanel.CurrentDifference + 1);
        }

        Button mPreviousButton;
        Button mNextButton;
        StackPanel mToolbar;

        readonly string mLeftName;
        readonly string mRightName;

        readonly TextDiffPanel mDiffPanel = new TextDiffPanel();

        /// <summary>
        /// Matches only when the changeset suffix ends the name; group 1 holds its digits.
        /// </summary>
        static readonly Regex CHANGESET_NAME = new Regex(@"@cs:(\d+)$");
    }
}
