// Stands in for the client's thread waiter builder under the name the xmerge tool uses: hands on to the UI library's one.
namespace Codice.Client.Common.Threading
{
    public class PlasticThreadWaiterBuilder : AppUiFramework.Threading.PlasticThreadWaiterBuilder
    {
    }
}
