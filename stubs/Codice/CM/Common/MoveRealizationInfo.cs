// Stands in for the client library's record of a move in an item's history: the path it came from and the path it went to.
namespace Codice.CM.Common
{
    public class MoveRealizationInfo : RepObjectInfo
    {
        public string SrcCmPath { get; set; }
        public string DstCmPath { get; set; }
    }
}
