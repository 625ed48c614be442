using System.Globalization;
using System.IO;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews
{
    /// <summary>
    /// Whether a query view's details pane was left open and how wide, kept per view beside the
    /// GUI configuration file.
    /// </summary>
    internal static class DetailsViewSettings
    {
        internal class Data
        {
            internal bool IsOpened { get; private set; }
            internal double WidthPercent { get; private set; }

            internal Data(bool bIsOpened, double widthPercent)
            {
                IsOpened = bIsOpened;
                WidthPercent = widthPercent;
            }
        }

        // A view never saved, or a file that can't be read, opens with the pane closed at the
        // default width.
        internal static Data GetDetailsViewSettings(string configFile, string key)
        {
            string file = GetFile(configFile, key);

            if (!File.Exists(file))
                return new Data(false, DEFAULT_WIDTH_PERCENT);

            string[] values = File.ReadAllText(file).Split(' ');
            double widthPercent;

            if (values.Length != 2 || !double.TryParse(
                    values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out widthPercent))
                return new Data(false, DEFAULT_WIDTH_PERCENT);

            return new Data(values[0] == "1", widthPercent);
        }

        internal static void SaveDetailsViewSettings(string configFile, string key, Data data)
        {
            File.WriteAllText(GetFile(configFile, key), string.Format(
                CultureInfo.InvariantCulture, "{0} {1}", data.IsOpened ? 1 : 0, data.WidthPercent));
        }

        static string GetFile(string configFile, string key)
        {
            return Path.Combine(
                Path.GetDirectoryName(configFile),
                Path.GetFileNameWithoutExtension(configFile) + "." + key + ".details.conf");
        }

        const double DEFAULT_WIDTH_PERCENT = 30;
    }
}
