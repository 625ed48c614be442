// Stands in for the client's edition check: a cloud edition works on a cloud server ("org@cloud").
namespace Codice.Client.Common
{
    public static class EditionToken
    {
        public static bool IsCloudEdition()
        {
            string server = ClientConfig.Get().GetDefaultServer();

            return server != null && server.EndsWith("@cloud");
        }
    }
}
