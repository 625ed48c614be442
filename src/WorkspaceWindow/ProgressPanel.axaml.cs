/*
 * Displays the progress of one operation as a status line, a main progress bar and a details line.
 * When given an IProgressOperation, it also shows a warning line, three phase bars side by side,
 * and Retry and Close buttons. BuildComponents creates those extra controls only in that second
 * case, so Refresh and Dispose stop early when the operation is null. Refresh switches the panel
 * into a finished state on a warning or an exception, which IsProgressOperationFinished exposes.
 * The buttons pass the user's choice back to the operation through Retry and Close.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using PlasticGui;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticGui.WorkspaceWindow;

namespace PlasticAvalonia.WorkspaceWindow
{
    internal class ProgressPanel : StackPanel
    {
        /// <summary>
        /// Set by Refresh and never cleared; reads false until a warning or an exception arrives.
        /// </summary>
        internal bool IsProgressOperationFinished
        {
            get { return mbIsProgressOperationFinished; }
        }

        internal ProgressPanel(IProgressOperation progressOperation)
        {
            mProgressOperation = progressOperation;
            BuildComponents();
        }

        /// <summary>
        /// Status, main bar and details are updated in both layouts; everything after the null
        /// check exists only when an operation was given.
        /// </summary>
        internal void Refresh(ProgressData progressData)
        {
            mStatusText.Text = progressData.Status;

            mProgressBar.Value = progressData.ProgressValue;
            mDetailsText.Text = progressData.Details;

            if (mProgressOperation == null)
                return;

            // A warning ends the operation: all four bars are hidden and only Close is offered,
            // never Retry. The phase values in this data are not read.
            if (!string.IsNullOrEmpty(progressData.WarningMessage))
            {
                mbIsProgressOperationFinished = true;

                mWarningText.Text = progressData.WarningMessage;

                mPhase1ProgressBar.IsVisible = false;
                mPhase2ProgressBar.IsVisible = false;
                mPhase3ProgressBar.IsVisible = false;
                mProgressBar.IsVisible = false;
                mCloseButton.IsVisible = true;
                return;
            }

            // PhasesProgressValues needs at least three entries, one per phase bar.
            mPhase1ProgressBar.Value = progressData.PhasesProgressValues[0];
            mPhase2ProgressBar.Value = progressData.PhasesProgressValues[1];
            mPhase3ProgressBar.Value = progressData.PhasesProgressValues[2];

            // Without an exception the phase bars just advance and the panel stays running.
            if (!progressData.HasExceptionOccurred)
                return;

            mbIsProgressOperationFinished = true;

            // The status text turns the theme's error colour. The phase bars remain visible with
            // their last values, while the main bar is hidden.
            mStatusText.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.ErrorText);

            mProgressBar.IsVisible = false;
            // Retry appears only when the data says the operation can be retried; Close is always
            // shown here.
            mRetryButton.IsVisible = progressData.IsRetryAvailable;
            mCloseButton.IsVisible = true;
        }

        internal void Dispose()
        {
            // With no operation, nothing was registered, because the buttons were never created.
            if (mProgressOperation == null)
                return;

            mEventExceptionsCatcher.UnsetClickEvent(
                mRetryButton, RetryButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mCloseButton, CloseButton_Clicked);
        }

        void RetryButton_Clicked(object sender, EventArgs args)
        {
            // Forwards the click to the operation; the panel changes none of its own state here.
            mProgressOperation.Retry();
        }

        void CloseButton_Clicked(object sender, EventArgs args)
        {
            mProgressOperation.Close();
        }

        void BuildComponents()
        {
            Orientation = Orientation.Vertical;
            Spacing = 5;
            Margin = new Avalonia.Thickness(10);

            mStatusText = TextBlocks.CreateTextBlock();
            mStatusText.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.Calculating);

            mProgressBar = ProgressBars.CreateProgressBar();

            mDetailsText = TextBlocks.CreateTextBlock();

            // Minimal layout with no buttons, warning line or phase bars; the fields for them stay
            // null.
            if (mProgressOperation == null)
            {
                Children.Add(mStatusText);
                Children.Add(mProgressBar);
                Children.Add(mDetailsText);
                return;
            }

            mWarningText = TextBlocks.CreateTextBlock();

            mRetryButton = Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.Retry));
            // Both buttons start hidden and appear only when Refresh reports a warning or an
            // exception.
            mRetryButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(
                mRetryButton, RetryButton_Clicked);

            mCloseButton = Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.Close));
            mCloseButton.IsVisible = false;
            mEventExceptionsCatcher.SetClickEvent(
                mCloseButton, CloseButton_Clicked);

            StackPanel stackPanelForButtons = new StackPanel();
            stackPanelForButtons.HorizontalAlignment = HorizontalAlignment.Right;
            stackPanelForButtons.Spacing = 5;
            stackPanelForButtons.Orientation = Orientation.Horizontal;
            stackPanelForButtons.Children.Add(mRetryButton);
            stackPanelForButtons.Children.Add(mCloseButton);

            // Top-to-bottom order: status, warning, phase bars, main bar, details, then the
            // buttons aligned right.
            Children.Add(mStatusText);
            Children.Add(mWarningText);
            Children.Add(CreatePhasesProgressArea());
            Children.Add(mProgressBar);
            Children.Add(mDetailsText);
            Children.Add(stackPanelForButtons);
        }

        Panel CreatePhasesProgressArea()
        {
            mPhase1ProgressBar = ProgressBars.CreateProgressBar();
            mPhase2ProgressBar = ProgressBars.CreateProgressBar();
            // Margins on the middle bar alone give a 5-unit gap on each side between the three
            // equal star-sized columns.
            mPhase2ProgressBar.Margin = new Avalonia.Thickness(5, 0, 5, 0);
            mPhase3ProgressBar = ProgressBars.CreateProgressBar();

            Grid result = new Grid();
            result.Margin = new Avalonia.Thickness(0, 0, 0, 5);
            result.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            result.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
            result.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));

            Grid.SetColumn(mPhase1ProgressBar, 0);
            Grid.SetColumn(mPhase2ProgressBar, 1);
            Grid.SetColumn(mPhase3ProgressBar, 2);

            result.Children.Add(mPhase1ProgressBar);
            result.Children.Add(mPhase2ProgressBar);
            result.Children.Add(mPhase3ProgressBar);
            return result;
        }

        TextBlock mStatusText;
        ProgressBar mProgressBar;
        TextBlock mDetailsText;

        ProgressBar mPhase1ProgressBar;
        ProgressBar mPhase2ProgressBar;
        ProgressBar mPhase3ProgressBar;
        TextBlock mWarningText;

        Button mRetryButton;
        Button mCloseButton;

        readonly IProgressOperation mProgressOperation;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        bool mbIsProgressOperationFinished = false;
    }
}
