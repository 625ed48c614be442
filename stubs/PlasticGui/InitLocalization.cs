// Stands in for the GUI library's localization start: threads started later format texts as the UI thread does.
using System.Globalization;

namespace PlasticGui
{
    public static class InitLocalization
    {
        public static void Init()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.CurrentUICulture;
        }
    }
}
