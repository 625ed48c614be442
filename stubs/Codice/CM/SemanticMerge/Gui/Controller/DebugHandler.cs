// Stands in for the semantic tool's windowless runs: resolve every conflict one way and save, or write the conflicts to a report file.
using System.Collections.Generic;
using System.IO;

using Codice.CM.SemanticMerge.Gui.Model;
using Codice.LogWrapper;

namespace Codice.CM.SemanticMerge.Gui.Controller
{
    public static class DebugHandler
    {
        public static void ResolveConflicts(SemanticToolInfo info, ThreeWayMergeExecutor executor)
        {
            MergeController controller = Build(info, executor);
            if (controller == null)
                return;

            foreach (Conflict conflict in controller.Conflicts)
                controller.ResolveConflict(conflict, info.AutomaticConflictResolution.Value);

            controller.SaveResult(controller.ResultFile);
        }

        public static void PrintConflictsReport(SemanticToolInfo info, ThreeWayMergeExecutor executor)
        {
            MergeController controller = Build(info, executor);

            List<string> lines = new List<string>();
            if (controller == null)
            {
                lines.Add("The files could not be parsed.");
            }
            else
            {
                lines.Add(string.Format("{0} conflicts", controller.Conflicts.Count));
                foreach (Conflict conflict in controller.Conflicts)
                    lines.Add(string.Format("{0}: {1} {2} (line {3})",
                        conflict.Kind,
                        conflict.Declaration.Type,
                        conflict.Declaration.FullName,
                        conflict.Declaration.LocationSpan.StartLine));
            }

            File.WriteAllLines(info.ConflictsReportFile, lines);
        }

        static MergeController Build(SemanticToolInfo info, ThreeWayMergeExecutor executor)
        {
            MergeController controller = new MergeController(
                info, Parsers.Get(info.FileLanguage), null, null, executor,
                new TwoWayMergeExecutor(), new DifferencesExecutor());
            controller.BuildMergeSource();

            if (controller.Merger == null)
            {
                mLog.ErrorFormat("Can't merge {0}: {1}",
                    info.ItemContributors[0].DstFile,
                    string.Join("; ", controller.MergeSource.ErrorContainer.UnparsedFiles));
                return null;
            }

            return controller;
        }

        static readonly ILog mLog = LogManager.GetLogger("DebugHandler");
    }
}
