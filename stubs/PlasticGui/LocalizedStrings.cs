// Stand-in for the GUI libraries' resource reader: one English string table per localization
// class, an embedded `key=text` file read once.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace PlasticGui
{
    internal class LocalizedStrings
    {
        internal LocalizedStrings(string resourceName)
        {
            mResourceName = resourceName;
        }

        internal string GetString(string key, object[] args)
        {
            string text;
            if (!GetTexts().TryGetValue(key, out text))
                return key;

            // Without arguments the text is handed back as it is: some callers format it later.
            if (args == null || args.Length == 0)
                return text;

            return string.Format(CultureInfo.CurrentCulture, text, args);
        }

        Dictionary<string, string> GetTexts()
        {
            lock (mLock)
            {
                if (mTexts == null)
                    mTexts = Load(mResourceName);

                return mTexts;
            }
        }

        static Dictionary<string, string> Load(string resourceName)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            using (Stream stream = typeof(LocalizedStrings).Assembly
                .GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    return result;

                using (StreamReader reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Length == 0 || line[0] == '#')
                            continue;

                        int separator = line.IndexOf('=');
                        if (separator <= 0)
                            continue;

                        result[line.Substring(0, separator).Trim()] =
                            line.Substring(separator + 1).Replace("\\n", "\n");
                    }
                }
            }

            return result;
        }

        Dictionary<string, string> mTexts;

        readonly string mResourceName;
        readonly object mLock = new object();
    }
}
