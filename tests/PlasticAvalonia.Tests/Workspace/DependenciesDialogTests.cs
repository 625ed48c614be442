/*
 * Checks that DependenciesDialog lists a selected change together with the changes it needs, and
 * reports the user's choice. The selected change moves a.txt into src/b.txt and depends on the
 * added src folder. The fixture answers the next DependenciesDialog with "Undo" and first captures
 * the row paths from its TreeDataGrid.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using Codice.Client.Commands;
using PlasticGui.WorkspaceWindow.PendingChanges;

using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class DependenciesDialogTests
    {
        [AvaloniaFact]
        public void UndoAsksToIncludeTheChangesASelectedChangeNeeds()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                ChangeInfo moved = new ChangeInfo
                {
                    Path = wk.GetPath("src/b.txt"),
                    OldPath = wk.GetPath("a.txt"),
                    ChangeTypes = ChangeTypes.Moved
                };
                ChangeInfo addedFolder = new ChangeInfo
                {
                    Path = wk.GetPath("src"),
                    ChangeTypes = ChangeTypes.Added
                };
                List<string> shown = null;

                // The answer is registered before the call, because IncludeDependencies returns
                // only once the dialog has been answered.
                wk.AnswerNextDialog<DependenciesDialog>("Undo", dialog =>
                    shown = dialog.GetLogicalDescendants().OfType<TreeDataGrid>().Single()
                        .Rows.Select(row => row.Model).OfType<DependencyNode>()
                        .Select(node => ChangeInfoView.GetPathDescription(wk.WkInfo.ClientPath, node.ChangeInfo))
                        .ToList());

                bool bInclude = DependenciesDialog.IncludeDependencies(
                    wk.WkInfo, wk.Window,
                    new List<ChangeDependencies> { new ChangeDependencies(moved, new List<ChangeInfo> { addedFolder }) },
                    "Undo");

                Assert.True(bInclude);
                // The move is shown as "old -> new" and its dependency follows it. Paths are given
                // forward slashes and no leading slash, so the check works on every platform.
                Assert.Equal(new[] { "a.txt -> src/b.txt", "src" },
                    shown.Select(p => p.Replace('\\', '/').TrimStart('/')));
            }
        }
    }
}
