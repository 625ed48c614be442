// Stands in for the UI framework's message box button sets; the spellings callers use share values.
namespace AppUiFramework.Controls
{
    public enum MessageBoxButtons
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel,
        OK = Ok
    }
}
