using Codice.Client.Common;

namespace PlasticAvalonia.Configuration
{
    /// <summary>
    /// A client that has never been told its server and user needs configuring before it starts.
    /// </summary>
    internal static class ConfigurationChecker
    {
        internal static bool NeedConfiguration()
        {
            return !ClientConfig.IsConfigured();
        }
    }
}
