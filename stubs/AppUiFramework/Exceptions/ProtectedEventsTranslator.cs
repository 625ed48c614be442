// Stands in for the UI framework's per-owner record of protected handlers, used with the static
// EventExceptionsCatcher methods.
namespace AppUiFramework.Exceptions
{
    public class ProtectedEventsTranslator
    {
        internal EventExceptionsCatcher Catcher { get { return mCatcher; } }

        readonly EventExceptionsCatcher mCatcher = new EventExceptionsCatcher();
    }
}
