// Stand-in for the client library's URL override files: the first line of a config file.
using System.IO;
using System.Linq;

namespace Codice.Utils
{
    public static class URLUtils
    {
        public static string GetUrlFromConfigFile(string fileName)
        {
            string file = UserConfigFolder.GetConfigFile(fileName);

            if (!File.Exists(file))
                return null;

            return File.ReadAllLines(file).Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
        }
    }
}
