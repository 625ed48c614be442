// Stands in for the UI framework's window placement memory: a window's size, position and
// maximized state, kept per section in a file beside the given config file.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

using Avalonia;
using Avalonia.Controls;

namespace AppUiFramework
{
    public static class WindowConfiguration
    {
        public static void LoadWindowConfig(
            Window window, int defaultWidth, int defaultHeight, string configFile, string section)
        {
            window.Width = defaultWidth;
            window.Height = defaultHeight;

            string file = GetFile(configFile, section);

            if (!File.Exists(file))
                return;

            double[] values = File.ReadAllText(file)
                .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();

            if (values.Length != 5 || values[0] <= 0 || values[1] <= 0)
                return;

            window.Width = values[0];
            window.Height = values[1];
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Position = new PixelPoint((int)values[2], (int)values[3]);

            if (values[4] != 0)
                window.WindowState = WindowState.Maximized;
        }

        public static void SaveWindowConfig(Window window, string configFile, string section)
        {
            bool isMaximized = window.WindowState == WindowState.Maximized;

            File.WriteAllText(GetFile(configFile, section), string.Join(" ",
                new double[]
                {
                    window.Bounds.Width, window.Bounds.Height,
                    window.Position.X, window.Position.Y, isMaximized ? 1 : 0
                }.Select(v => v.ToString(CultureInfo.InvariantCulture))));
        }

        static string GetFile(string configFile, string section)
        {
            return Path.Combine(
                Path.GetDirectoryName(configFile),
                Path.GetFileNameWithoutExtension(configFile) + "." + section + ".conf");
        }
    }
}
