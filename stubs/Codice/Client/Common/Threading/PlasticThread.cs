// Stand-in for the client library's thread helpers: the delegate type of a background operation.
namespace Codice.Client.Common.Threading
{
    public static class PlasticThread
    {
        public delegate void Operation();
    }
}
