// Stand-in for the app library's names of the programs that send usage events.
namespace CodiceApp.EventTracking
{
    public enum ApplicationIdentifier
    {
        Xplastic,
        Gluon
    }
}
