// Stands in for the merge library's tool check: whether a configured merge tool is this program started as its semantic or binary merge tool.
using System;
using System.IO;

using Codice.Client.Common;

namespace Codice.CM.Client.Gui.Merge
{
    public static class IsPlasticTool
    {
        public static bool CheckSemanticMerge(string tool, string arguments)
        {
            return IsThisProgram(tool) && HasFlag(arguments, "--semanticmerge");
        }

        public static bool CheckBinaryMerge(string tool, string arguments)
        {
            return IsThisProgram(tool) && HasFlag(arguments, "--binmerge");
        }

        static bool IsThisProgram(string tool)
        {
            if (string.IsNullOrEmpty(tool))
                return false;

            return string.Equals(
                Path.GetFileNameWithoutExtension(tool.Trim('"')),
                GetProcessName.ForPlasticX(),
                StringComparison.OrdinalIgnoreCase);
        }

        static bool HasFlag(string arguments, string flag)
        {
            return Array.IndexOf(ArgumentsParser.ParseArguments(arguments), flag) >= 0;
        }
    }
}
