// Stand-in for the client library's handling of failed server calls: it keeps the UI that asks
// for credentials when a server refuses them (the in-process stand-in server never does).
namespace Codice.Client.Common.Connection
{
    public interface IAskCredentialsUi
    {
    }

    public static class PlasticMethodExceptionHandling
    {
        public static void InitializeAskCredentialsUi(IAskCredentialsUi credentialsUi)
        {
            mCredentialsUi = credentialsUi;
        }

        static IAskCredentialsUi mCredentialsUi;
    }
}
