// Stand-in for the UI framework's prompt about an unknown server certificate; the in-process
// stand-in server has no certificates to ask about.
using PlasticPipe.Certificates;

namespace AppUiFramework
{
    public class ChannelCertificateUiImpl : ICertificateUi
    {
    }
}
