/*
 * Opens the merge window for an external tool request. The arguments are parsed into a
 * MergeToolInfo, and the request goes to the semantic, binary or text merge path of an
 * ILaunchTool. The default LaunchTool opens each window through PlasticDispatcher and blocks the
 * calling thread while it waits for the dispatched work. Any exception during launch is passed to
 * ExceptionsHandler on the dispatcher and reported as failure.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.Threading;

using Codice.Client.Commands;
using Codice.Client.BaseCommands;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.Client.Gui.Merge;

using AppUiFramework.Threading;
using MergetoolGui.Merge;
using PlasticGui.EventTracking;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge
{
    public class XMergeLauncher : IToolLauncher
    {
        internal XMergeLauncher(IWindowHandler windowHandler) :
            this (new LaunchTool(windowHandler))
        {
        }

        /// <summary>
        /// Lets a different ILaunchTool take the place of the window-based LaunchTool that the
        /// other constructor builds.
        /// </summary>
        internal XMergeLauncher(ILaunchTool launchTool)
        {
            mLaunchTool = launchTool;
        }

        bool IToolLauncher.Launch(
            string tool, string arguments, string fileExtensions)
        {
            try
            {
                MergeToolInfo mergeToolInfo = MergeToolInfoCreator.BuildMergeToolInfo(
                    ArgumentsParser.ParseArguments(arguments), true);

                // Semantic merge is chosen when the tool and arguments name it, or when the file
                // extensions match the right-hand file's name. Binary merge is checked only after
                // that, and anything else falls through to the text merge.
                if (IsPlasticTool.CheckSemanticMerge(tool, arguments) ||
                    SemanticChecker.ShouldLaunchSemanticMerge(
                        fileExtensions, mergeToolInfo.Right.FileName))
                {
                    TrackFeatureUseEvent.For(GetEventCloudOrganization.Default(),"launch semanticmerge tool");
                    return mLaunchTool.LaunchSemanticMergeTool(mergeToolInfo);
                }
                    
                if (IsPlasticTool.CheckBinaryMerge(tool, arguments))
                    return mLaunchTool.LaunchBinMergeTool(mergeToolInfo);

                TrackFeatureUseEvent.For(GetEventCloudOrganization.Default(),"launch xmerge tool");

                return mLaunchTool.LaunchMergeTool(mergeToolInfo);
            }
            catch (Exception e)
            {
                // The exception is handled asynchronously on the dispatcher, and the method
                // returns false without waiting for it.
                PlasticDispatcher.InvokeAsync(()=> 
                {
                    ExceptionsHandler.HandleException(e);
                });
                
                return false;
            }
        }

        internal class LaunchTool : ILaunchTool
        {
            internal LaunchTool(IWindowHandler windowHandler)
            {
                mWindowHandler = windowHandler;
            }

            bool ILaunchTool.LaunchSemanticMergeTool(MergeToolInfo toolInfo)
            {
                // The first Result waits for the dispatched call to hand back the window's
                // Task<bool>, and the second waits for that task and returns its value.
                var parseResult = PlasticDispatcher.InvokeAsync(() => mWindowHandler.LaunchSemanticMergeWindow(toolInfo));
                var taskResult = parseResult.Result;
                return taskResult.Result;
            }

            bool ILaunchTool.LaunchBinMergeTool(MergeToolInfo toolInfo)
            {
                PlasticDispatcher.InvokeAsync(
                    () => mWindowHandler.LaunchBinMergeWindow(toolInfo)).Wait();

                // Success means the result file exists on disk after the wait, not any value
                // returned by the window.
                return HasSavedResultFile(toolInfo.ResultFile);
            }

            bool ILaunchTool.LaunchMergeTool(MergeToolInfo toolInfo)
            {
                MergeInfo mergeInfo = new MergeInfo(toolInfo);

                // When AutomaticOrSilentMerge handles the merge, no window is opened and success
                // depends only on whether the result file exists.
                if (AutomaticOrSilentMerge.Handle(
                    toolInfo, mergeInfo))
                    return HasSavedResultFile(toolInfo.ResultFile);

                PlasticDispatcher.InvokeAsync(
                    () => mWindowHandler.LaunchXMergeWindow(toolInfo, mergeInfo)).Wait();

                return HasSavedResultFile(toolInfo.ResultFile);
            }

            static bool HasSavedResultFile(string resultFile)
            {
                return File.Exists(resultFile);
            }

            readonly IWindowHandler mWindowHandler;
        }

        internal interface ILaunchTool
        {
            bool LaunchSemanticMergeTool(MergeToolInfo toolInfo);
            bool LaunchBinMergeTool(MergeToolInfo toolInfo);
            bool LaunchMergeTool(MergeToolInfo toolInfo);
        }

        public interface IWindowHandler
        {
            Task LaunchXMergeWindow(
                MergeToolInfo toolInfo,
                MergeInfo mergeInfo);

            Task LaunchBinMergeWindow(
                MergeToolInfo toolInfo);

            Task<bool> LaunchSemanticMergeWindow(
                MergeToolInfo toolInfo);
        }

        readonly ILaunchTool mLaunchTool;
    }
}
