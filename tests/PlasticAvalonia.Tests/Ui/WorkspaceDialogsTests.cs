using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using Codice.CM.Common;

using PlasticAvalonia.WorkspaceWindow.Views;

namespace PlasticAvalonia.Tests.Ui
{
    public class WorkspaceDialogsTests
    {
        [AvaloniaFact]
        public void ErrorReportShowsTheErrorOfTheSelectedItem()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                string wkPath = Path.Combine(Path.GetTempPath(), "wk");
                WorkspaceInfo wkInfo = new WorkspaceInfo("wk", wkPath);
                List<ItemError> errors = new List<ItemError>
                {
                    new ItemError(Path.Combine(wkPath, "src", "main.c"), new Exception("locked by another user")),
                    new ItemError(Path.Combine(wkPath, "readme.txt"), new Exception("access denied"))
                };

                Task<bool> report = ErrorReportDialog.ShowAsync(
                    driver.Owner, wkInfo, errors, "Update", "Some items could not be updated");
                ErrorReportDialog dialog = driver.GetDialog<ErrorReportDialog>();
                TextBox problem = dialog.GetLogicalDescendants().OfType<TextBox>()
                    .Single(textBox => textBox.AcceptsReturn);

                Assert.Equal(2, dialog.Table.Rows.Count);
                string firstShown = problem.Text;

                dialog.Table.RowSelection.SelectedIndex = new Avalonia.Controls.IndexPath(1);
                DialogDriver.RunPendingWork();

                Assert.NotEqual(firstShown, problem.Text);
                Assert.Contains(firstShown.Contains("locked") ? "access denied" : "locked", problem.Text);

                DialogDriver.Click(dialog.CloseButton);
                Assert.False(DialogDriver.WaitResult(report));
            }
        }
    }
}
