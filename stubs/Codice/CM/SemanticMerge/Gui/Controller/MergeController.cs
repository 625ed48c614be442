// Stands in for the semantic tool's merge controller: loads base, source and destination, merges their declarations, keeps the conflicts' resolutions and saves the result file.
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge.Gui.Model;

namespace Codice.CM.SemanticMerge.Gui.Controller
{
    public interface IGetResultFile
    {
        /// <summary>Null when the user cancels.</summary>
        Task<string> GetResultFile(string suggestedFileName);
    }

    public class MergeController
    {
        public SemanticToolInfo SemanticToolInfo { get; private set; }
        public MergeSource MergeSource { get; private set; }
        public SemanticMerger Merger { get; private set; }
        public ColorConfiguration Colors { get; private set; }

        public List<Conflict> Conflicts { get { return Merger.Conflicts; } }
        public int UnresolvedConflictsCount { get { return Merger.UnresolvedConflictsCount; } }
        public string ResultFile { get { return SemanticToolInfo.ItemContributors[0].ResultFile; } }

        public MergeController(
            SemanticToolInfo info,
            IParser parser,
            ColorConfiguration colors,
            Automatic3WayMergeExecutor automaticMergeExecutor,
            ThreeWayMergeExecutor threeWayMergeExecutor,
            TwoWayMergeExecutor twoWayMergeExecutor,
            DifferencesExecutor differencesExecutor)
        {
            SemanticToolInfo = info;
            Colors = colors;
            mParser = parser;
            // A declaration changed on both sides is first merged line by line without asking.
            mAutomaticMergeExecutor = automaticMergeExecutor ?? threeWayMergeExecutor;
            mTwoWayMergeExecutor = twoWayMergeExecutor;
            mDifferencesExecutor = differencesExecutor;
        }

        public void BuildMergeSource()
        {
            MergeSource = MergeSource.Load(SemanticToolInfo.ItemContributors[0], mParser);

            if (MergeSource.ErrorContainer.HasUnparsedFiles() || !MergeSource.Files.ContainsKey(Contributor.Base))
                return;

            Merger = new SemanticMerger(
                MergeSource.Files[Contributor.Base].Root,
                MergeSource.Files[Contributor.Source].Root,
                MergeSource.Files[Contributor.Destination].Root,
                mAutomaticMergeExecutor,
                mTwoWayMergeExecutor);
        }

        public void ResolveConflict(Conflict conflict, ResolveConflictAction action)
        {
            conflict.Resolution = action;
        }

        public string GetResult()
        {
            return Merger.GetResult();
        }

        /// <summary>
        /// The lines of the conflict's source text against its destination text.
        /// </summary>
        public List<string> GetConflictDifferences(Conflict conflict)
        {
            return mDifferencesExecutor.GetDifferences(
                conflict.Src == null ? string.Empty : conflict.Src.GetText(),
                conflict.Dst == null ? string.Empty : conflict.Dst.GetText());
        }

        public void SaveResult(string resultFile)
        {
            File.WriteAllText(resultFile, GetResult());
        }

        /// <summary>
        /// For --automatic and --silent: saves without a window when nothing conflicts (asking
        /// for a result file when none was given). True when no window is needed.
        /// </summary>
        public async Task<bool> HandleAutomaticOrSilentMerge(IGetResultFile getResultFile)
        {
            if (!SemanticToolInfo.IsAutomatic && !SemanticToolInfo.IsSilent)
                return false;

            if (Merger == null)
                return false;

            if (UnresolvedConflictsCount > 0)
                return SemanticToolInfo.IsSilent;

            string resultFile = ResultFile ?? await getResultFile.GetResultFile(
                Path.GetFileName(SemanticToolInfo.ItemContributors[0].DstFile));

            if (resultFile == null)
                return false;

            SaveResult(resultFile);
            return true;
        }

        readonly IParser mParser;
        readonly ThreeWayMergeExecutor mAutomaticMergeExecutor;
        readonly TwoWayMergeExecutor mTwoWayMergeExecutor;
        readonly DifferencesExecutor mDifferencesExecutor;
    }
}
