using System;

namespace PlasticAvalonia
{
    /// <summary>
    /// The program's command-line flags. --xmerge starts the text merge tool, which reads the
    /// rest of the line itself, as do --semanticmerge and --binmerge for the semantic and the
    /// binary merge tools; --dark picks the dark theme.
    /// </summary>
    internal class PlasticArguments
    {
        internal bool LaunchXMerge { get; private set; }
        internal bool LaunchSemanticMerge { get; private set; }
        internal bool LaunchBinMerge { get; private set; }
        internal bool UseDarkTheme { get; private set; }

        internal PlasticArguments(string[] args)
        {
            if (args == null)
                return;

            LaunchXMerge = Array.IndexOf(args, "--xmerge") >= 0;
            LaunchSemanticMerge = Array.IndexOf(args, "--semanticmerge") >= 0;
            LaunchBinMerge = Array.IndexOf(args, "--binmerge") >= 0;
            UseDarkTheme = Array.IndexOf(args, "--dark") >= 0;
        }
    }
}
