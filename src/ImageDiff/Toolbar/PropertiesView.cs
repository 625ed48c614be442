/*
 * Wraps a single toggle button in a panel. Each click relabels the button between the
 * show-properties and hide-properties strings, based on its checked state, and passes that state
 * to the listener given at construction. The click handler is attached through an
 * EventExceptionsCatcher when the components are built. Dispose detaches it through the same
 * catcher, so the handler stays attached until Dispose is called.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using ImagesGui;
using ImagesGui.ImageDiff;

namespace PlasticAvalonia.ImageDiff.Toolbar
{
    internal class PropertiesView : Panel
    {
        internal Button Button { get { return mDiffPropertiesToggleButton; } }

        internal PropertiesView(IImageDiffToolbarPropertiesListener listener)
        {
            mListener = listener;
            BuildComponents();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mDiffPropertiesToggleButton,
                DiffPropertiesToggleButton_Click);
        }

        void DiffPropertiesToggleButton_Click(object sender, System.EventArgs e)
        {
            // IsChecked has already flipped when Click is raised, so a checked button reads the
            // hide-properties string and an unchecked one the show-properties string. IsChecked
            // starts as false, so Value has a value here.
            mDiffPropertiesToggleButton.Content = ImagesLocalization.GetString(
                mDiffPropertiesToggleButton.IsChecked.Value ?
                    ImagesLocalization.Name.HideProperties :
                    ImagesLocalization.Name.ShowProperties);

            mListener.PropertiesButtonClicked(mDiffPropertiesToggleButton.IsChecked.Value);
        }

        void BuildComponents()
        {
            mDiffPropertiesToggleButton = AppUiFramework.ControlBuilder.Buttons.CreateToggleButton(
                ImagesLocalization.GetString(ImagesLocalization.Name.ShowProperties));
            mDiffPropertiesToggleButton.IsChecked = false;

            mEventExceptionsCatcher.SetClickEvent(mDiffPropertiesToggleButton,
                DiffPropertiesToggleButton_Click);

            Children.Add(mDiffPropertiesToggleButton);
        }

        ToggleButton mDiffPropertiesToggleButton;
        readonly IImageDiffToolbarPropertiesListener mListener;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
