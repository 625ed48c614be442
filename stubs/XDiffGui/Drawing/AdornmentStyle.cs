// Stands in for the diff library's adornment style: the thickness of the lines drawn around differences.
namespace XDiffGui.Drawing
{
    public static class AdornmentStyle
    {
        public static double LINE_THICKNESS = 1;
        public static double CURRENT_REGION_LINE_THICKNESS = 1.5;
    }
}
