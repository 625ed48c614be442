using System.Threading.Tasks;

using Avalonia.Controls;

using Codice.Client.Common;
using Codice.CM.Client.Differences.Merge;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.Tree;

using MergetoolGui.Merge;

namespace SemanticMergeAvalonia
{
    /// <summary>
    /// Picks the semantic parser for a tool request, and opens the semantic tool from the client.
    /// </summary>
    internal static class SemanticMergeLauncher
    {
        /// <summary>
        /// False, after telling the user, when no parser reads the request's language.
        /// </summary>
        internal static bool TryGetParser(SemanticToolInfo semanticToolInfo, out IParser parser)
        {
            parser = Parsers.Get(semanticToolInfo.FileLanguage);

            if (parser != null)
                return true;

            GuiMessage.ShowError(SemanticLocalization.GetString(
                SemanticLocalization.Name.NoParserForLanguage, semanticToolInfo.FileLanguage));
            return false;
        }

        /// <summary>
        /// Opens the semantic diff, or the semantic merge over the parent window until it closes.
        /// True when the diff opened or the merge result was saved; false when the files can't be
        /// parsed, so the caller can use the text merge tool instead.
        /// </summary>
        internal static async Task<bool> LaunchFromMergeToolInfo(Window parentWindow, MergeToolInfo toolInfo)
        {
            SemanticToolInfo semanticToolInfo = BuildSemanticToolInfo(toolInfo);

            IParser parser = Parsers.Get(semanticToolInfo.FileLanguage);
            if (parser == null)
                return false;

            if (semanticToolInfo.IsSemanticDiff())
            {
                DiffController diffController = new DiffController(semanticToolInfo, parser, null);
                diffController.BuildMergeSource();

                if (diffController.MergeSource.ErrorContainer.HasUnparsedFiles())
                    return false;

                new Diff.DiffWindow(diffController).Show(parentWindow);
                return true;
            }

            MergeController mergeController = new MergeController(
                semanticToolInfo,
                parser,
                Codice.CM.Client.Differences.Graphic.ColorConfiguration.Value,
                new Automatic3WayMergeExecutor(),
                new ThreeWayMergeExecutor(),
                new TwoWayMergeExecutor(),
                new DifferencesExecutor());
            mergeController.BuildMergeSource();

            if (mergeController.Merger == null ||
                mergeController.MergeSource.ErrorContainer.HasUnrebuiltFiles())
                return false;

            System.DateTime lastWriteTime = ResultSavedStatus.GetResultFileLastWriteTime(toolInfo.ResultFile);

            await new Merge.MergeWindow(mergeController).ShowDialog(parentWindow);

            return ResultSavedStatus.HasSavedResultFile(toolInfo.ResultFile, lastWriteTime);
        }

        static SemanticToolInfo BuildSemanticToolInfo(MergeToolInfo toolInfo)
        {
            SemanticToolInfo result = new SemanticToolInfo();
            result.FileLanguage = LanguageFromFile.Get(toolInfo.Right.FileName);
            result.ItemContributors.Add(new ItemContributor
            {
                SrcFile = toolInfo.Left.FileName,
                DstFile = toolInfo.Right.FileName,
                BaseFile = toolInfo.Base?.FileName,
                ResultFile = toolInfo.ResultFile,
                SrcName = toolInfo.Left.SymbolicName,
                DstName = toolInfo.Right.SymbolicName,
                BaseName = toolInfo.Base?.SymbolicName
            });
            return result;
        }
    }
}
