/*
 * Combines the saved per-source color settings with the replication sources currently available
 * and produces two lists. One holds every source to display, and the other is the complete
 * configuration to keep. Sources missing from the saved settings get a new entry from a
 * caller-supplied factory, and that entry is appended to both lists.
 */
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByReplicationSource
{
    /// <summary>
    /// AvailableReplicationSources drives the options list. ConfigReplicationSources holds the
    /// saved entries plus any new ones.
    /// </summary>
    internal class ReplicationSourcesColorConfig
    {
        internal List<BrExReplicationSourceColor> AvailableReplicationSources = null;
        internal List<BrExReplicationSourceColor> ConfigReplicationSources = null;

        /// <summary>
        /// Traces as follows. Saved [A,B] with available [B,C] gives available [B (saved), C (new)]
        /// and config [A,B,C]. Saved entries for unavailable sources are kept in the config but not
        /// shown, and shown entries are the same instances held in the config list. A null saved
        /// list is treated as empty.
        /// </summary>
        internal static ReplicationSourcesColorConfig Build(
            List<RepositorySpec> availableRepSpecs,
            List<BrExReplicationSourceColor> configReplicationSources,
            Func<RepositorySpec, BrExReplicationSourceColor> buildReplicationSourceColor)
        {
            // A fresh list is built so that appending new entries does not modify the caller's
            // saved list.
            List<BrExReplicationSourceColor> configReps = new();

            if (configReplicationSources != null)
                configReps.AddRange(configReplicationSources);

            List<BrExReplicationSourceColor> availableReps = new();

            Dictionary<RepositorySpec, BrExReplicationSourceColor> configRepsDict =
                IndexByRepSpec(configReplicationSources);

            foreach (RepositorySpec repSpec in availableRepSpecs)
            {
                if (!configRepsDict.ContainsKey(repSpec))
                {
                    BrExReplicationSourceColor newConfig = buildReplicationSourceColor.Invoke(repSpec);
                    configReps.Add(newConfig);
                    availableReps.Add(newConfig);
                    continue;
                }

                availableReps.Add(configRepsDict[repSpec]);
            }

            return new ReplicationSourcesColorConfig()
            {
                AvailableReplicationSources = availableReps,
                ConfigReplicationSources = configReps,
            };
        }

        /// <summary>
        /// Maps each RepSpec to its saved entry. If the same RepSpec is saved more than once, the
        /// first entry is kept and later ones are skipped, so Add never throws on a duplicate key.
        /// Null input yields an empty map.
        /// </summary>
        static Dictionary<RepositorySpec, BrExReplicationSourceColor> IndexByRepSpec(
            List<BrExReplicationSourceColor> configReplicationSources)
        {
            Dictionary<RepositorySpec, BrExReplicationSourceColor> result = new();

            if (configReplicationSources == null)
                return result;

            foreach (BrExReplicationSourceColor config in configReplicationSources)
            {
                if (result.ContainsKey(config.RepSpec))
                {
                    continue;
                }

                result.Add(config.RepSpec, config);
            }

            return result;
        }
    }
}
