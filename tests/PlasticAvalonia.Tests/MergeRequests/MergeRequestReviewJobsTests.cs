using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml.Styling;
using Xunit;

using AppUiFramework.Controls.RichTextBox;
using Codice.CM.Common;
using PlasticGui;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation;

namespace PlasticAvalonia.Tests.MergeRequests
{
    [Collection("Home")]
    public class MergeRequestReviewJobsTests
    {
        [AvaloniaFact]
        public void AnAtInTheDescriptionOffersTheServersUsersAndThePickedOneIsSaved()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                MergeRequestFixture fixture = MergeRequestFixture.Create(driver);
                StandInServer.ServerData server = StandInServer.Store.LoadServer("local");
                server.Users.AddRange(new[] { "carol", "bob" });
                StandInServer.Store.SaveServer("local", server);
                ReviewInfo review = MergeRequestMoreJobsTests.CreateAsBob(fixture);
                PlasticWindow window = MergeRequestMoreJobsTests.OpenWorkspaceWindow(fixture);
                MergeRequestWindow mrWindow = MergeRequestMoreJobsTests.Open(window, fixture, review);
                // The editor's template, as the program's theme gives it.
                mrWindow.Styles.Add(new StyleInclude(new System.Uri("avares://AvaloniaEdit/"))
                {
                    Source = new System.Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml")
                });
                DescriptionPanel description = mrWindow.GetLogicalDescendants().OfType<DescriptionPanel>().Single();

                DialogDriver.Click(description.GetLogicalDescendants().OfType<Button>().Single());
                RichTextBox editor = description.GetLogicalDescendants().OfType<RichTextBox>().Single();
                editor.TextArea.PerformTextInput("Please look, ");
                editor.TextArea.PerformTextInput("@");
                DialogDriver.RunPendingWork();
                editor.TextArea.PerformTextInput("ca");
                DialogDriver.RunPendingWork();
                editor.TextArea.RaiseEvent(new KeyEventArgs { RoutedEvent = InputElement.KeyDownEvent, Key = Key.Enter });
                DialogDriver.Click(description.GetLogicalDescendants().OfType<Button>().Single(
                    b => b.Content as string == PlasticLocalization.GetString(PlasticLocalization.Name.UpdateButton)));

                Assert.Equal("Please look, @carol ", StandInServer.Store.Load(fixture.RepSpec).Reviews.Single().Comment);
                Assert.Equal("Please look, @carol ",
                    description.GetLogicalDescendants().OfType<TextBox>().Single().Text);
                mrWindow.Close();
                window.Close();
            }
        }
    }
}
