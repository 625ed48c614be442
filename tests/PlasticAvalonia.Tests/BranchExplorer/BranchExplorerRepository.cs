/*
 * Builds the history on a server repository named code by writing a.txt and checking it in while
 * the workspace switches between branches, so changeset ids follow the order of the check-ins. The
 * merge is never performed: only a merge link is added to the stored data. Tests read RepSpec and
 * WkInfo, and CheckinOn adds a changeset to any branch.
 */
using System.Collections.Generic;
using System.IO;

using Codice.CM.Common;
using StandInServer;

using PlasticAvalonia.Tests.Core;

namespace PlasticAvalonia.Tests.BranchExplorer
{
    /// <summary>
    /// A repository with three branches and a merge: main has changesets 1 and 4, /main/task 2
    /// and 3 (started at 1), /main/fix none (started at 1); 3 is merged into 4. The workspace is
    /// on main at 4.
    /// </summary>
    internal class BranchExplorerRepository
    {
        internal RepositorySpec RepSpec { get; private set; }
        internal WorkspaceInfo WkInfo { get; private set; }

        internal BranchExplorerRepository(TempHome home)
        {
            RepSpec = Store.CreateRepository(TempHome.SERVER, "code").GetRepSpec();
            string path = Path.Combine(home.Path, "wk");
            Directory.CreateDirectory(path);
            WkInfo = Workspaces.Create("wk", path, RepSpec);

            string file = Path.Combine(path, "a.txt");
            long first = Checkin(file, "one");

            // Both branches start at the first check-in, so /main/fix stays empty.
            Repository.CreateBranch(RepSpec, "/main/task", first, null);
            Repository.CreateBranch(RepSpec, "/main/fix", first, null);

            Workspaces.SwitchToBranch(WkInfo, "/main/task");
            Checkin(file, "two");
            long merged = Checkin(file, "three");

            Workspaces.SwitchToBranch(WkInfo, "/main");
            long destination = Checkin(file, "four");

            // The link from the last /main/task check-in to the /main one is written straight into
            // the repository data.
            Store.Update(RepSpec, data =>
            {
                MergeLinkData link = new MergeLinkData
                {
                    SourceChangesetId = merged,
                    DestinationChangesetId = destination,
                    Type = "Merge"
                };
                data.MergeLinks.Add(link);
                return link;
            });
        }

        /// <summary>
        /// Always leaves the workspace on /main, whatever branch it was on before.
        /// </summary>
        internal void CheckinOn(string branch, string content)
        {
            Workspaces.SwitchToBranch(WkInfo, branch);
            Checkin(Path.Combine(WkInfo.ClientPath, "a.txt"), content);
            Workspaces.SwitchToBranch(WkInfo, "/main");
        }

        /// <summary>
        /// The content is also the check-in comment; returns the new changeset's id.
        /// </summary>
        long Checkin(string file, string content)
        {
            File.WriteAllText(file, content);
            return Workspaces.Checkin(WkInfo, new List<string> { file }, content).ChangesetId;
        }
    }
}
