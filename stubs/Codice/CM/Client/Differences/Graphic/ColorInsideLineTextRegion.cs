// Stands in for the differences library's coloured region of a line: from a column to an end column (exclusive), with its colour.
namespace Codice.CM.Client.Differences.Graphic
{
    public class ColorInsideLineTextRegion
    {
        public int InitialColumn { get; set; }
        public int EndColumn { get; set; }
        public ArgbColor Color { get; set; }
    }
}
