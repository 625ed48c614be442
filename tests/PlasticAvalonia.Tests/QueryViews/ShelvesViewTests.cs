/*
 * Builds a full ShelvesView over a workspace that has one shelve and checks the view's whole
 * cycle. Selecting the shelve should open its diff, and deleting it after a confirmation should
 * remove it from the store and from the list, leaving the empty-state message. The test acts as
 * the diff container and records the parameters of the last diff shown. The fixture answers the
 * confirmation question.
 */
using System.Collections.Generic;

using Avalonia.Headless.XUnit;
using Xunit;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Tests.Workspace;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Shelves;

namespace PlasticAvalonia.Tests.QueryViews
{
    [Collection("Home")]
    public class ShelvesViewTests : ShelvesView.IDiffViewContainer
    {
        [AvaloniaFact]
        public void SelectedShelveShowsItsDiffAndIsDeletedOnceConfirmed()
        {
            using (WorkspaceFixture fixture = new WorkspaceFixture())
            {
                fixture.WriteFile("a.txt", "shelved\n");
                // The returned ChangesetInfo is kept so the same shelve can be selected and its id
                // compared later.
                ChangesetInfo shelve = StandInServer.Workspaces.Shelve(
                    fixture.WkInfo, new List<string> { fixture.GetPath("a.txt") }, "try");

                // The fixture fills several of the view's collaborator slots, and this test is the
                // diff container.
                ShelvesView view = ShelvesView.BuildForPlastic(
                    fixture.WkInfo, fixture.Window, this, fixture, null, null, null, null,
                    fixture, fixture, fixture, null, null, null, null, null, null);
                DialogDriver.RunPendingWork();

                Assert.Single(view.ShelvesList.Table.Rows);

                view.ShelvesList.SelectShelve(shelve);
                // Selection is expected to reach ShowDiffViewForParameters synchronously, with the
                // shelve as the diff's destination changeset.
                Assert.Equal(shelve.ChangesetId, mShownDiff.DestinationChangesetId);

                // Answers the delete confirmation positively so that clicking Delete goes ahead.
                fixture.QuestionAnswer = GuiMessage.GuiMessageResponseButton.Positive;
                DialogDriver.Click(view.DeleteButton);
                DialogDriver.RunPendingWork();

                // Checks both the stored repository data and the view, then that the empty-state
                // panel shows the localized no-shelves text.
                Assert.Empty(StandInServer.Store.Load(fixture.RepSpec).Shelves);
                Assert.Empty(view.ShelvesList.Table.Rows);
                Assert.Contains(PlasticGui.PlasticLocalization.GetString(
                    PlasticGui.PlasticLocalization.Name.NoShelvesCreated),
                    QueryViewsJobsTests.Texts(view.EmptyStatePanel));
            }
        }

        void ShelvesView.IDiffViewContainer.ShowDiffViewForParameters(DiffWindowParameters parameters)
        {
            mShownDiff = parameters;
        }

        void ShelvesView.IDiffViewContainer.CloseDiffView(bool bClearShelvesViewSelection)
        {
        }

        void ShelvesView.IDiffViewContainer.ShowAttributesPanel()
        {
        }

        DiffWindowParameters mShownDiff;
    }
}
