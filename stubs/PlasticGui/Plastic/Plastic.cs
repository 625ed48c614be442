// Stand-in for the GUI library's entry to the client API: Plastic.API.
namespace PlasticGui
{
    public static class Plastic
    {
        public static IPlasticAPI API { get; } = new PlasticAPI();
        public static PlasticConfigAPI ConfigAPI { get; } = new PlasticConfigAPI();
        public static Codice.Client.Common.WebApi.IPlasticWebRestApi WebRestAPI { get; } =
            new Codice.Client.Common.WebApi.OfflineWebRestApi();
    }
}
