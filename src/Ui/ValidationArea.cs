using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework;

namespace PlasticAvalonia.Ui
{
    /// <summary>
    /// The left part of a dialog's buttons area: a progress indicator and the label where the
    /// dialog's validation shows its progress and its error or warning.
    /// </summary>
    internal class ValidationArea : DockPanel
    {
        internal Control Progress { get { return mProgress; } }
        internal TextBox Label { get { return mLabel; } }

        internal ValidationArea()
        {
            mProgress = ControlBuilder.ProgressBars.CreateProgressBar();
            mProgress.Width = PROGRESS_WIDTH;
            mProgress.VerticalAlignment = VerticalAlignment.Center;
            mProgress.Margin = new Avalonia.Thickness(0, 0, 5, 0);

            mLabel = ControlBuilder.TextBoxes.CreateSelectableLabel();
            mLabel.VerticalAlignment = VerticalAlignment.Center;

            SetDock(mProgress, Dock.Left);
            Children.Add(mProgress);
            Children.Add(mLabel);
        }

        readonly ProgressBar mProgress;
        readonly TextBox mLabel;

        const int PROGRESS_WIDTH = 40;
    }
}
