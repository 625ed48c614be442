// Stand-in for the client's per-user config folder: $HOME/.plastic4 (HOME is read on each call,
// so a test or a try points it at a fresh folder).
using System;
using System.IO;

namespace Codice.Utils
{
    public static class UserConfigFolder
    {
        public static string GetConfigDirectory()
        {
            string home = Environment.GetEnvironmentVariable("HOME");

            if (string.IsNullOrEmpty(home))
                home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            string result = Path.Combine(home, ".plastic4");
            Directory.CreateDirectory(result);
            return result;
        }

        public static string GetConfigFile(string fileName)
        {
            return Path.Combine(GetConfigDirectory(), fileName);
        }
    }
}
