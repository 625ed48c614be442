/*
 * Implements IToolLauncher for image diffs. It parses the diff tool arguments and returns false
 * unless both files have a preview generator for their extension. Otherwise it posts the opening
 * of an ImageDiffWindow to the UI dispatcher and returns true.
 */
using System;

using Codice.Client.BaseCommands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences.Merge;

using AppUiFramework.Threading;
using MergetoolGui.Merge;

using ImagesAvalonia.ItemPreview.Factories;

namespace ImagesAvalonia.ImageDiff
{
    /// <summary>
    /// Opens the image diff window for the files the diff tool arguments name; false when they
    /// aren't both images it can show.
    /// </summary>
    internal class ImageDiffLauncher : IToolLauncher
    {
        bool IToolLauncher.Launch(string tool, string arguments, string fileExtensions)
        {
            try
            {
                MergeToolInfo toolInfo = MergeToolInfoCreator.BuildMergeToolInfo(
                    ArgumentsParser.ParseArguments(arguments), true);

                // Only extensions are checked: a.png against b.txt fails because .txt has no
                // generator.
                if (!SupportedImageDiffFormats.IsSupported(toolInfo.Left.FileName, PreviewGeneratorFactory.Get()) ||
                    !SupportedImageDiffFormats.IsSupported(toolInfo.Right.FileName, PreviewGeneratorFactory.Get()))
                    return false;

                // Posted, so Launch returns true before the window exists. The right file name
                // also serves as the item path.
                PlasticDispatcher.Post(() => ImageDiffWindow.Show(
                    toolInfo.Right.FileName,
                    toolInfo.Left.FileName,
                    toolInfo.Right.FileName,
                    toolInfo.Left.SymbolicName,
                    toolInfo.Right.SymbolicName,
                    toolInfo.ComparisonMethod));
                return true;
            }
            catch (Exception e)
            {
                // Any failure in parsing or checking is reported on the dispatcher and turned into
                // false.
                PlasticDispatcher.Post(() => ExceptionsHandler.HandleException(e));
                return false;
            }
        }
    }
}
