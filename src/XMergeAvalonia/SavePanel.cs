/*
 * Shows how many merge conflicts remain and passes save-and-exit clicks to a listener, which does
 * the actual saving. The owner calls UpdateConflictsLeft whenever the count changes, and that call
 * is what turns the button on and off.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using MergetoolGui;

namespace XMergeAvalonia
{
    /// <summary>
    /// The merge window's bottom bar: how many conflicts are left, and the save-and-exit button,
    /// enabled once none is.
    /// </summary>
    internal class SavePanel : DockPanel
    {
        internal Button SaveAndExitButton { get { return mSaveAndExitButton; } }

        internal SavePanel(ISavePanelListener listener)
        {
            mListener = listener;

            mConflictsTextBlock = TextBlocks.CreateTextBlock();
            mConflictsTextBlock.VerticalAlignment = VerticalAlignment.Center;

            mSaveAndExitButton = Buttons.CreatePrimaryButton(MergetoolLocalization.GetString(
                MergetoolLocalization.Name.SaveAndExit));
            mSaveAndExitButton.Click += SaveAndExitButton_Click;
            DockPanel.SetDock(mSaveAndExitButton, Dock.Right);

            Margin = new Thickness(5);
            // The button is docked right and added first, so the text block, added last, fills the
            // remaining width.
            Children.Add(mSaveAndExitButton);
            Children.Add(mConflictsTextBlock);
        }

        internal void UpdateConflictsLeft(int conflictsLeft)
        {
            // For example, 3 shows the conflicts-left text with 3 and disables the button; 0 shows
            // the no-conflicts text and enables it.
            mConflictsTextBlock.Text = conflictsLeft == 0 ?
                MergetoolLocalization.GetString(MergetoolLocalization.Name.NoConflicts) :
                MergetoolLocalization.GetString(MergetoolLocalization.Name.ConflictsLeft, conflictsLeft);
            mSaveAndExitButton.IsEnabled = conflictsLeft == 0;
        }

        void SaveAndExitButton_Click(object sender, RoutedEventArgs e)
        {
            // The panel only reports the click; what is saved and whether the window closes is up
            // to the listener.
            mListener.OnSaveAndExitButtonClicked();
        }

        readonly ISavePanelListener mListener;
        readonly TextBlock mConflictsTextBlock;
        readonly Button mSaveAndExitButton;
    }
}
