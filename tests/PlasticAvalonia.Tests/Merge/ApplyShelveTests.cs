/*
 * Checks in a base version of a.txt, shelves a change to it, undoes the change and then merges the
 * shelve back with MergeShelve. The file must hold the shelved text again, and the workspace must
 * have no pending merge link, because a shelve is applied rather than merged.
 */
using System.Collections.Generic;
using System.IO;

using Avalonia.Headless.XUnit;

using Xunit;

using Codice.CM.Common;
using PlasticAvalonia.Tests.Core;
using PlasticGui.WorkspaceWindow.Merge;
using StandInServer;

namespace PlasticAvalonia.Tests.Merge
{
    [Collection("Home")]
    public class ApplyShelveTests
    {
        [AvaloniaFact]
        public void ShelveMergedFromItsBaseBringsItsChangesBackWithoutAMergeLink()
        {
            using (TempHome home = new TempHome())
            {
                RepositorySpec repSpec = Store.CreateRepository(TempHome.SERVER, "repo").GetRepSpec();
                string path = Path.Combine(home.Path, "wk");
                Directory.CreateDirectory(path);
                WorkspaceInfo wkInfo = Workspaces.Create("wk", path, repSpec);
                string file = Path.Combine(path, "a.txt");

                File.WriteAllText(file, "a\n");
                Workspaces.Add(wkInfo, new[] { file });
                Workspaces.Checkin(wkInfo, null, "base");

                File.WriteAllText(file, "shelved\n");
                ChangesetInfo shelve = Workspaces.Shelve(wkInfo, new List<string> { file }, "try");
                // Undo returns the file to the checked-in "a\n", so the merge below is what brings
                // back "shelved\n".
                Workspaces.Undo(wkInfo, null);

                MergeCalculation merge = MergeCalculation.FromObject(
                    wkInfo, shelve, null, new MergeDialogParameters(repSpec, EnumMergeType.MergeShelve));
                // No merge launcher is given, so this flow is expected to need no merge tool.
                merge.Process(wkInfo, null, MergeContributorType.Both, new MergeSolvedFileConflicts());

                Assert.Equal("shelved\n", File.ReadAllText(file));
                Assert.Empty(Workspaces.GetMetadata(wkInfo).PendingMergeLinks);
            }
        }
    }
}
