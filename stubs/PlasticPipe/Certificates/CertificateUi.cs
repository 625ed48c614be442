// Stand-in for the network layer's certificate checks: it keeps what asks the user about an
// unknown server certificate (the in-process stand-in server has none).
namespace PlasticPipe.Certificates
{
    public interface ICertificateUi
    {
    }

    public static class CertificateUi
    {
        public static void RegisterHandler(ICertificateUi handler)
        {
            mHandler = handler;
        }

        static ICertificateUi mHandler;
    }
}
