/*
 * Checks that a saved replication source colour is found again when the same repository is given
 * in another spec form. One entry for code@local is saved with an alias, hidden and blue. Build
 * then receives the specs rep:code and other, the loaded saved entries, and a factory for sources
 * with no saved entry. The result must reuse the saved settings for the first and build the second
 * through the factory.
 */
using System.Collections.Generic;

using Avalonia.Media;
using Xunit;

using Codice.CM.Common;
using Codice.Client.Common.Specs.Generators;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByReplicationSource;

namespace PlasticAvalonia.Tests.Core
{
    [Collection("Home")]
    public class ReplicationSourceColorsTests
    {
        [Fact]
        public void SavedSourceColorIsFoundAgainForTheSameRepositoryOnTheDefaultServer()
        {
            using (new TempHome())
            {
                BrExReplicationSourceColorSerializer.SaveConfig(
                    new List<BrExReplicationSourceColor>
                    {
                        new BrExReplicationSourceColor(
                            RepositorySpecGenerator.Parse(false, "code@local"), "origin", false, Colors.Blue)
                    });

                ReplicationSourcesColorConfig config = ReplicationSourcesColorConfig.Build(
                    new List<RepositorySpec>
                    {
                        RepositorySpecGenerator.Parse(false, "rep:code"),
                        RepositorySpecGenerator.Parse(false, "other")
                    },
                    BrExReplicationSourceColorSerializer.Load(),
                    repSpec => new BrExReplicationSourceColor(repSpec, "new", true, Colors.Red));

                // Both specs end up configured, and the first takes the saved alias, hidden state
                // and blue colour, so rep:code is matched to code@local.
                Assert.Equal(2, config.ConfigReplicationSources.Count);
                Assert.Equal("origin", config.AvailableReplicationSources[0].Alias);
                Assert.False(config.AvailableReplicationSources[0].IsVisible);
                Assert.Equal(Colors.Blue, config.AvailableReplicationSources[0].Color);
                // The second has no saved entry and comes from the factory; its spec shows the
                // configured default server local was filled in.
                Assert.Equal("other@local", config.AvailableReplicationSources[1].RepSpec.ToString());
            }
        }
    }
}
