using System;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.Merge;

using AppUiFramework.Threading;
using MergetoolGui.Merge;

namespace PlasticAvalonia.Diff
{
    /// <summary>
    /// Opens the built-in diff window for the files the diff tool arguments name.
    /// </summary>
    internal class XDiffLauncher : IToolLauncher
    {
        // What a changeset named from inside the diff opens (its changeset diff).
        internal Action<long> OpenChangesetAction { get; set; }

        bool IToolLauncher.Launch(string tool, string arguments, string fileExtensions)
        {
            try
            {
                MergeToolInfo toolInfo = MergeToolInfoCreator.BuildMergeToolInfo(
                    ArgumentsParser.ParseArguments(arguments), true);

                PlasticDispatcher.Post(() =>
                    XMergeAvalonia.LaunchXDiffWindow.ForMergeToolInfo(toolInfo, null, null));
                return true;
            }
            catch (Exception e)
            {
                PlasticDispatcher.Post(() => ExceptionsHandler.HandleException(e));
                return false;
            }
        }
    }
}
