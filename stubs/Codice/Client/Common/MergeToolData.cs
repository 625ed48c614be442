// Stands in for the client configuration's entry of a merge tool: the command lines that merge
// files of the given extensions and revision type.
using Codice.CM.Common;

namespace Codice.Client.Common
{
    public class MergeToolData
    {
        public string FileExtensions { get; set; }
        public EnumRevisionType FileType { get; set; }
        public string[] Tools { get; set; }
    }
}
