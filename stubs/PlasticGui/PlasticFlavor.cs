// Stands in for the GUI library's product flavours (full client, companion app, editions).
namespace PlasticGui
{
    public enum PlasticFlavor
    {
        Plastic,
        PlasticX,
        X,
        Work,
        Windows,
        Gluon,
        Cloud,
        Enterprise
    }

    public static class PlasticFlavorExtensions
    {
        public static bool IsPlastic(this PlasticFlavor flavor)
        {
            return flavor != PlasticFlavor.Gluon;
        }

        public static bool IsGluon(this PlasticFlavor flavor)
        {
            return flavor == PlasticFlavor.Gluon;
        }
    }
}
