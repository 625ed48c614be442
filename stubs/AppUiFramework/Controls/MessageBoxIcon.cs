// Stands in for the UI framework's message box icons; the spellings callers use share values.
namespace AppUiFramework.Controls
{
    public enum MessageBoxIcon
    {
        None,
        Info,
        Warning,
        Error,
        Question,
        Information = Info
    }
}
