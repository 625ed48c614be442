/*
 * Checks that the properties comments panel edits a branch's comment and saves it on the server.
 * The test clicks Edit and finds the one visible TextBox among the panel's logical descendants. It
 * replaces the text, clicks the localized Save button, and reads the branch back through
 * Plastic.API to confirm the change.
 */
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using Codice.CM.Common;
using PlasticGui;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Properties;

namespace PlasticAvalonia.Tests.QueryViews
{
    [Collection("Home")]
    public class CommentsPanelTests
    {
        [AvaloniaFact]
        public void EditedCommentOfABranchIsSavedOnTheServer()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                RepositorySpec repSpec = driver.CreateRepository("code");
                StandInServer.Repository.CreateBranch(repSpec, "/main/task", 0, "old comment");

                CommentsPanel panel = new CommentsPanel(repSpec, null);
                driver.Owner.Content = panel;
                panel.UpdateSelectedObject(Plastic.API.GetBranchInfo(repSpec, "/main/task"));

                DialogDriver.Click(panel.EditButton);

                // Throws unless exactly one visible TextBox exists once edit mode is on.
                TextBox commentsTextBox = panel.GetLogicalDescendants().OfType<TextBox>().Single(t => t.IsVisible);
                Assert.Equal("old comment", commentsTextBox.Text);

                commentsTextBox.Text = "new comment";
                DialogDriver.Click(GetButton(panel, PlasticLocalization.Name.SaveButton));

                Assert.Equal("new comment", Plastic.API.GetBranchInfo(repSpec, "/main/task").Comment);
                // After saving, the edit box is hidden again.
                Assert.False(commentsTextBox.IsVisible);
            }
        }

        /// <summary>
        /// Finds a button by its localized caption. It throws unless exactly one Button has string
        /// content equal to that caption.
        /// </summary>
        static Button GetButton(Control parent, PlasticLocalization.Name text)
        {
            return parent.GetLogicalDescendants().OfType<Button>().Single(
                b => b.Content as string == PlasticLocalization.GetString(text));
        }
    }
}
