/*
 * Checks that the user colour config file keeps one entry per user, stores edits and drops deleted
 * users. The list is reloaded from the file between steps, so each update or delete works on what
 * was actually saved. The final load is compared with the expected single, edited entry.
 */
using System.Collections.Generic;

using Avalonia.Media;
using Xunit;

using PlasticAvalonia.Tests.Core;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByUser;

namespace PlasticAvalonia.Tests.BranchExplorer
{
    [Collection("Home")]
    public class UserColorsTests
    {
        [Fact]
        public void UserColorsAreAddedOnceUpdatedAndDeletedInTheConfigFile()
        {
            using (new TempHome())
            {
                BrExUserColor bob = BrExUserColor.CreateFromSEIDData("bob");
                BrExUserColor carol = BrExUserColor.CreateFromSEIDData("carol");

                List<BrExUserColor> config = BrExUserColorSerializer.LoadConfig();
                // The first user appears twice, built from the same data; the final count of one,
                // after the second user is deleted, shows the duplicate was not stored.
                BrExUserColorSerializer.AddUsersToConfig(
                    new List<BrExUserColor> { bob, carol, BrExUserColor.CreateFromSEIDData("bob") }, config);

                config = BrExUserColorSerializer.LoadConfig();
                // config[0] is the first user added, as the Id assertion at the end confirms.
                BrExUserColor changed = config[0];
                changed.OtherNickName = "bobby";
                changed.Color = Color.FromArgb(255, 200, 10, 20);
                BrExUserColorSerializer.UpdateUserInConfig(changed, config);
                BrExUserColorSerializer.DeleteUserFromConfig(carol, BrExUserColorSerializer.LoadConfig());

                List<BrExUserColor> loaded = BrExUserColorSerializer.LoadConfig();
                Assert.Single(loaded);
                Assert.Equal(bob.Id, loaded[0].Id);
                Assert.Equal("bobby", loaded[0].OtherNickName);
                Assert.Equal(Color.FromArgb(255, 200, 10, 20), loaded[0].Color);
            }
        }
    }
}
