// Stands in for the tray app's auto-start setting: an autostart entry of the tray in the desktop.
using System;
using System.IO;

namespace VcsTray.Vfs
{
    public static class PlasticFsAutoStart
    {
        public static bool IsEnabled()
        {
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

            if (string.IsNullOrEmpty(configHome))
                configHome = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config");

            return File.Exists(Path.Combine(configHome, "autostart", TRAY_ENTRY));
        }

        const string TRAY_ENTRY = "unityvcstray.desktop";
    }
}
