// Stands in for the UI framework's modal dialog: a title, an explanation, the content rows and a
// buttons area with room for a validation panel on the left.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

using AppUiFramework.ControlBuilder;
using PlasticGui;

namespace AppUiFramework
{
    public class PlasticDialog : Window, IPlasticDialogCloser
    {
        public PlasticDialog()
        {
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            CanResize = false;
            ShowInTaskbar = false;

            mTitleTextBlock = TextBlocks.CreateMultilineTextBlock(string.Empty);
            TextBlocks.AddH2Class(mTitleTextBlock);
            mTitleTextBlock.IsVisible = false;

            mExplanationTextBlock = TextBlocks.CreateMultilineTextBlock(string.Empty);
            mExplanationTextBlock.Margin = new Thickness(0, SPACING, 0, 0);
            mExplanationTextBlock.IsVisible = false;

            mComponentsPanel = new StackPanel();
            mComponentsPanel.Spacing = SPACING;
            mComponentsPanel.Margin = new Thickness(0, SPACING * 2, 0, 0);

            mButtonsPanel = new StackPanel();
            mButtonsPanel.Orientation = Orientation.Horizontal;
            mButtonsPanel.Spacing = SPACING;
            mButtonsPanel.HorizontalAlignment = HorizontalAlignment.Right;

            mButtonsArea = new DockPanel();
            mButtonsArea.Margin = new Thickness(0, SPACING * 3, 0, 0);
            DockPanel.SetDock(mButtonsPanel, Dock.Right);
            mButtonsArea.Children.Add(mButtonsPanel);

            StackPanel header = new StackPanel();
            mHeaderPanel = header;
            header.Children.Add(mTitleTextBlock);
            header.Children.Add(mExplanationTextBlock);

            DockPanel root = new DockPanel();
            root.Margin = new Thickness(DIALOG_PADDING);
            DockPanel.SetDock(header, Dock.Top);
            DockPanel.SetDock(mButtonsArea, Dock.Bottom);
            root.Children.Add(header);
            root.Children.Add(mButtonsArea);
            root.Children.Add(mComponentsPanel);

            Content = root;

            Opened += (sender, e) => mOpenDialogs.Add(this);
            Closed += (sender, e) => mOpenDialogs.Remove(this);
        }

        /// <summary>
        /// The dialogs on screen, the last opened last.
        /// </summary>
        internal static IReadOnlyList<PlasticDialog> OpenDialogs { get { return mOpenDialogs; } }

        public DialogResult DialogResult { get { return mDialogResult; } }

        protected Panel ButtonsPanel { get { return mButtonsPanel; } }

        protected Panel HeaderPanel { get { return mHeaderPanel; } }

        public void SetTitle(string title)
        {
            mTitleTextBlock.Text = title;
            mTitleTextBlock.IsVisible = !string.IsNullOrEmpty(title);
        }

        /// <summary>
        /// A control in place of the title text.
        /// </summary>
        public void SetTitle(Control title)
        {
            mTitleTextBlock.IsVisible = false;
            mHeaderPanel.Children.Insert(mHeaderPanel.Children.IndexOf(mTitleTextBlock) + 1, title);
        }

        public void SetExplanation(string explanation)
        {
            mExplanationTextBlock.Text = explanation;
            mExplanationTextBlock.IsVisible = !string.IsNullOrEmpty(explanation);
        }

        public void AddComponents(params Control[] components)
        {
            foreach (Control component in components)
            {
                if (component != null)
                    mComponentsPanel.Children.Add(component);
            }
        }

        /// <summary>
        /// Buttons go in the given order at the right of the buttons area; null entries are skipped.
        /// </summary>
        /// <summary>
        /// For dialogs that lay their buttons out themselves: adds the given ones (nulls skipped)
        /// to that panel, in order.
        /// </summary>
        public static void AddButtonsToPanel(Panel panel, params Control[] buttons)
        {
            foreach (Control button in buttons)
            {
                if (button != null)
                    panel.Children.Add(button);
            }
        }

        public void AddButtons(params Control[] buttons)
        {
            foreach (Control button in buttons)
            {
                if (button != null)
                    mButtonsPanel.Children.Add(button);
            }
        }

        public void AddLeftPanelInButtonsArea(Control panel)
        {
            DockPanel.SetDock(panel, Dock.Left);
            mButtonsArea.Children.Insert(0, panel);
        }

        public void AddFillPanelInButtonsArea(Control panel)
        {
            panel.Margin = new Thickness(0, 0, SPACING, 0);
            mButtonsArea.Children.Add(panel);
        }

        public void Close(DialogResult result)
        {
            mDialogResult = result;
            base.Close(result);
        }

        void IPlasticDialogCloser.CloseDialog()
        {
            Close(DialogResult.Ok);
        }

        /// <summary>
        /// Shows the dialog modally and keeps the UI running in a nested frame until it closes, so
        /// that callers that can't await get the result as a return value.
        /// </summary>
        public T ShowDialogSync<T>(Window owner)
        {
            Task<T> task = owner != null ? ShowDialog<T>(owner) : ShowWithoutOwner<T>();

            if (!task.IsCompleted)
            {
                DispatcherFrame frame = new DispatcherFrame();
                task.ContinueWith(
                    t => Dispatcher.UIThread.Post(() => frame.Continue = false),
                    TaskScheduler.Default);
                Dispatcher.UIThread.PushFrame(frame);
            }

            return task.GetAwaiter().GetResult();
        }

        Task<T> ShowWithoutOwner<T>()
        {
            TaskCompletionSource<T> result = new TaskCompletionSource<T>();
            Closed += (sender, e) => result.TrySetResult(mDialogResult is T ? (T)(object)mDialogResult : default(T));
            Show();
            return result.Task;
        }

        static readonly List<PlasticDialog> mOpenDialogs = new List<PlasticDialog>();

        readonly TextBlock mTitleTextBlock;
        readonly TextBlock mExplanationTextBlock;
        readonly StackPanel mComponentsPanel;
        Panel mHeaderPanel;
        readonly StackPanel mButtonsPanel;
        readonly DockPanel mButtonsArea;
        DialogResult mDialogResult = DialogResult.None;

        const int SPACING = 5;
        const int DIALOG_PADDING = 20;
    }
}
