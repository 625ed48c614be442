// Stands in for the UI framework's toggle switch factory.
using Avalonia.Controls;

namespace AppUiFramework.ControlBuilder
{
    public static class ToggleSwitches
    {
        public static ToggleSwitch CreateToggleSwitch()
        {
            ToggleSwitch result = new ToggleSwitch();
            result.OnContent = null;
            result.OffContent = null;
            return result;
        }

        /// <summary>
        /// The knob jumps instead of sliding, for switches whose state is set from code.
        /// </summary>
        public static void AddDisableAnimationsClass(ToggleSwitch toggleSwitch)
        {
            toggleSwitch.Classes.Add("disableAnimations");
            toggleSwitch.Transitions = null;
        }
    }
}
