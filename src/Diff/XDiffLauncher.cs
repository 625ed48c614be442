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
        /// <summary>
        /// When set, the diff window can open the diff of a changeset its sides come from.
        /// </summary>
        internal Action<long> OpenChangesetAction { get; set; }

        bool IToolLauncher.Launch(string tool, string arguments, string fileExtensions)
        {
            try
            {
                MergeToolInfo toolInfo = MergeToolInfoCreator.BuildMergeToolInfo(
                    ArgumentsParser.ParseArguments(arguments), true);

                Action<long> openChangeset = OpenChangesetAction;

                PlasticDispatcher.Post(() =>
                {
                    XMergeAvalonia.XDiffWindow window =
                        XMergeAvalonia.LaunchXDiffWindow.ForMergeToolInfo(toolInfo, null, null);

                    if (openChangeset != null)
                        window.SetOpenChangesetAction(openChangeset);
                });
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
