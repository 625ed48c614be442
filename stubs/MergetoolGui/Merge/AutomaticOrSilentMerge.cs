// Stands in for the merge tools' windowless merge: an automatic or silent request merges without asking when nothing conflicts.
using System.Threading.Tasks;

using Codice.CM.Client.Differences.Merge;
using Codice.CM.SemanticMerge.Gui.Controller;
using Codice.CM.SemanticMerge.Gui.Model;
using Codice.LogWrapper;

namespace MergetoolGui.Merge
{
    public static class AutomaticOrSilentMerge
    {
        /// <summary>
        /// True when the request is done without a window: the result was saved, or the request
        /// is silent and conflicts leave it unsaved. False means a window must resolve it.
        /// </summary>
        public static bool Handle(MergeToolInfo toolInfo, MergeInfo mergeInfo)
        {
            if (!toolInfo.IsAutomatic && !toolInfo.IsSilent)
                return false;

            string result = mergeInfo.GetAutomaticResult();
            if (result != null)
            {
                mergeInfo.SaveResult(result);
                return true;
            }

            if (toolInfo.IsSilent)
            {
                mLog.InfoFormat("{0} conflicts in {1}: the silent merge leaves the result unsaved",
                    mergeInfo.ConflictsCount, toolInfo.ResultFile);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The semantic tool's form: the same, over the declarations' merge; a missing result
        /// file is asked for.
        /// </summary>
        public static Task<bool> Handle(
            SemanticToolInfo toolInfo,
            MergeController mergeController,
            IGetResultFile getResultFile)
        {
            return mergeController.HandleAutomaticOrSilentMerge(getResultFile);
        }

        static readonly ILog mLog = LogManager.GetLogger("AutomaticOrSilentMerge");
    }
}
