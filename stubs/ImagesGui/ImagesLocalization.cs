// Stand-in for the image diff tool's localization (texts in ImagesLocalization.txt).
using PlasticGui;

namespace ImagesGui
{
    public static class ImagesLocalization
    {
        public enum Name
        {
            HideProperties,
            ImageDiffWindowTitle,
            ImageProperties,
            ShowProperties
        }

        public static string GetString(Name name, params object[] args)
        {
            return mStrings.GetString(name.ToString(), args);
        }

        static readonly LocalizedStrings mStrings = new LocalizedStrings("ImagesLocalization.txt");
    }
}
