/*
 * Provides the branch explorer's search box, a match counter and previous/next buttons, and
 * forwards them to an IBranchExplorerView. Typing does not search directly. Each text change
 * restarts a DispatcherTimer, and only when it ticks, DELAY_MS after the last change, does the
 * view get DelayedSearchTextChanged. Enter, Shift+Enter and the two buttons ask the view to move
 * to the next or previous match. The view reports its position back through UpdateSearchCounter.
 * Dispose stops the timer and removes every handler this class attached.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    /// <summary>
    /// The search box of the branch explorer: the search runs a moment after the typing stops;
    /// Enter and Shift+Enter (or the arrows) step through the matches, counted beside the box.
    /// </summary>
    internal class BrExSearchField : DockPanel
    {
        /// <summary>
        /// This is implemented by the view that owns the search results. The field only signals it
        /// and never holds any results itself.
        /// </summary>
        internal interface IBranchExplorerView
        {
            void DelayedSearchTextChanged();
            void FocusNextSearchResult();
            void FocusPreviousSearchResult();
        }

        /// <summary>
        /// A null box text is reported as empty, so callers never get null.
        /// </summary>
        internal string Text { get { return mTextBox.Text ?? string.Empty; } }

        internal BrExSearchField(IBranchExplorerView view)
        {
            mView = view;

            mTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(DELAY_MS) };
            mTimer.Tick += Timer_Tick;

            BuildComponents();
        }

        internal void UpdateSearchCounter(int currentIndex, int totalResults)
        {
            // With blank search text the counter is hidden by setting it to empty text. Otherwise
            // the view's numbers are shown as given, for example 2 and 5 become "2/5".
            mCounterTextBlock.Text = string.IsNullOrWhiteSpace(Text) ?
                string.Empty : string.Format("{0}/{1}", currentIndex, totalResults);
        }

        internal void SelectAllAndFocusAsync()
        {
            // Posting defers the focus and selection to a later pass of the UI thread, after the
            // work currently running there has finished.
            Dispatcher.UIThread.Post(() =>
            {
                mTextBox.Focus();
                mTextBox.SelectAll();
            });
        }

        internal void Dispose()
        {
            mTimer.Stop();
            mTimer.Tick -= Timer_Tick;
            mTextBox.TextChanged -= TextBox_TextChanged;
            mTextBox.KeyDown -= TextBox_KeyDown;
            mPreviousButton.Click -= PreviousButton_Click;
            mNextButton.Click -= NextButton_Click;
        }

        /// <summary>
        /// Stop then Start restarts the interval. For example, keys typed 100 ms apart keep pushing
        /// the tick back, and the search fires once, 300 ms after the last key.
        /// </summary>
        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            mTimer.Stop();
            mTimer.Start();
        }

        void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Clearing the text raises TextChanged, so the view still gets a delayed search
                // for the now-empty text.
                mTextBox.Text = string.Empty;
                e.Handled = true;
                return;
            }

            if (e.Key != Key.Enter)
                return;

            // A pending delayed search is dropped before stepping, so the view does not also get a
            // text-changed call right after the step.
            mTimer.Stop();

            if (e.KeyModifiers.HasFlag(KeyModifiers.Shift))
                mView.FocusPreviousSearchResult();
            else
                mView.FocusNextSearchResult();

            e.Handled = true;
        }

        void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            mView.FocusPreviousSearchResult();
        }

        void NextButton_Click(object sender, RoutedEventArgs e)
        {
            mView.FocusNextSearchResult();
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped on its first tick, so each burst of typing produces a single
            // call to the view.
            mTimer.Stop();
            mView.DelayedSearchTextChanged();
        }

        void BuildComponents()
        {
            mTextBox = new TextBox
            {
                Width = 220,
                Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.BrExSearchWatermark),
                VerticalAlignment = VerticalAlignment.Center
            };
            mTextBox.TextChanged += TextBox_TextChanged;
            mTextBox.KeyDown += TextBox_KeyDown;

            mCounterTextBlock = new TextBlock
            {
                Margin = new Thickness(6, 0),
                VerticalAlignment = VerticalAlignment.Center
            };

            mPreviousButton = new Button { Content = "\u2191", VerticalAlignment = VerticalAlignment.Center };
            ToolTip.SetTip(mPreviousButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.BrExSearchPrevious));
            mPreviousButton.Click += PreviousButton_Click;

            mNextButton = new Button { Content = "\u2193", VerticalAlignment = VerticalAlignment.Center };
            ToolTip.SetTip(mNextButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.BrExSearchNext));
            mNextButton.Click += NextButton_Click;

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(mCounterTextBlock);
            buttons.Children.Add(mPreviousButton);
            buttons.Children.Add(mNextButton);

            // The counter and buttons are docked right. The text box is added last and takes the
            // remaining width as the fill child.
            DockPanel.SetDock(buttons, Dock.Right);
            Children.Add(buttons);
            Children.Add(mTextBox);
        }

        const int DELAY_MS = 300;

        TextBox mTextBox;
        TextBlock mCounterTextBlock;
        Button mPreviousButton;
        Button mNextButton;

        readonly DispatcherTimer mTimer;
        readonly IBranchExplorerView mView;
    }
}
