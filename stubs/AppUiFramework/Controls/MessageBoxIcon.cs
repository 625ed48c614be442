// Stands in for the UI framework's message box icons.
namespace AppUiFramework.Controls
{
    public enum MessageBoxIcon
    {
        None,
        Info,
        Information = Info,
        Question,
        Warning,
        Error
    }
}
