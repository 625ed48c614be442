// Stand-in for the client library's encrypted-server support: it keeps what asks for a missing
// encryption password (the stand-in server stores nothing encrypted).
namespace Codice.Client.Common.Encryption
{
    public interface IEncryptionPasswordProvider
    {
    }

    public static class ClientEncryptionServiceProvider
    {
        public static void SetEncryptionPasswordProvider(IEncryptionPasswordProvider provider)
        {
            mProvider = provider;
        }

        static IEncryptionPasswordProvider mProvider;
    }
}
