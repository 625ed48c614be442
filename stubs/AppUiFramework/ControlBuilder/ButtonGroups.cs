// Stands in for the UI framework's segmented control factory.
using AppUiFramework.Controls;

namespace AppUiFramework.ControlBuilder
{
    public static class ButtonGroups
    {
        public static ButtonGroup CreateButtonGroup()
        {
            ButtonGroup result = new ButtonGroup();
            result.SelectionMode = ButtonGroup.SelectionModeType.One;
            return result;
        }
    }
}
