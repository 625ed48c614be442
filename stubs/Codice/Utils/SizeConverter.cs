// Stand-in for the client library's byte-count formatter ("512 bytes", "1.5 KB", "3.2 MB").
using System.Globalization;

namespace Codice.Utils
{
    public static class SizeConverter
    {
        public static string ConvertToSizeString(long size)
        {
            if (size < 1024)
                return string.Format("{0} bytes", size);

            string[] units = { "KB", "MB", "GB", "TB" };
            double value = size;
            int unit = -1;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }

            return string.Format(CultureInfo.InvariantCulture, "{0:0.#} {1}", value, units[unit]);
        }
    }
}
