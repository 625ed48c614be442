// Stands in for the UI framework's toggle switch factory.
using Avalonia.Controls;

namespace AppUiFramework.ControlBuilder
{
    public static class ToggleSwitches
    {
        public static ToggleSwitch CreateToggleSwitch()
        {
            return new ToggleSwitch();
        }

        // Switches in rows that get reused should flip at once, without the knob's animation.
        public static void AddDisableAnimationsClass(ToggleSwitch toggleSwitch)
        {
            toggleSwitch.Classes.Add("disableAnimations");
        }
    }
}
