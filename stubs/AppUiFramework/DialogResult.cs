// Stands in for the UI framework's dialog result; the spellings callers use share two values.
namespace AppUiFramework
{
    public enum DialogResult
    {
        None,
        Ok,
        Cancel,
        Abort,
        OK = Ok,
        Accepted = Ok,
        Cancelled = Cancel
    }
}
