/*
 * Runs a two-way sync between a repository and a bare Git repository. Git commands build the bare
 * remote and a clone holding one commit. The sync dialog collects the settings, and its
 * GitSyncData is used for both runs. The first sync should import the commit with its author, and
 * a new workspace should then get the file. A checkin on that workspace followed by the second
 * sync should push a commit that Git then reads back from the remote.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Xunit;

using AppUiFramework.Controls;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Replication.GitSync;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Replication.GitSync;

namespace PlasticAvalonia.Tests.Sync
{
    [Collection("Home")]
    public class GitSyncTests
    {
        [AvaloniaFact]
        public void GitCommitsComeInAndNewChangesetsGoBackToGit()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                StandInServer.ClientConfiguration.Configure("local", "alice");
                RepositorySpec repSpec = driver.CreateRepository("code");
                string home = System.Environment.GetEnvironmentVariable("HOME");
                string remote = Path.Combine(home, "remote.git");
                string clone = Path.Combine(home, "clone");

                // The author is set with -c on the command, so no global Git identity is needed.
                // The push targets master by name, whatever the clone's default branch is, because
                // the later reads use master.
                Git(home, "init", "--quiet", "--bare", remote);
                Git(home, "clone", "--quiet", remote, clone);
                File.WriteAllText(Path.Combine(clone, "readme.txt"), "from git\n");
                Git(clone, "add", "readme.txt");
                Git(clone, "-c", "user.name=bob", "-c", "user.email=bob@example.invalid", "commit", "--quiet", "-m", "first in git");
                Git(clone, "push", "--quiet", "origin", "HEAD:master");

                // The dialog task completes when the dialog closes; pending work runs first so its
                // controls exist before the remote path is typed.
                Task<GitSyncData> dialogTask = GitSyncDialog.SyncAsync(driver.Owner, repSpec);
                GitSyncDialog dialog = driver.GetDialog<GitSyncDialog>();
                DialogDriver.RunPendingWork();
                dialog.GetLogicalDescendants().OfType<DropDownTextBox>().Single().Text = remote;
                DialogDriver.Click(dialog.GetLogicalDescendants().OfType<Button>().Single(b => b.IsDefault));
                GitSyncData data = DialogDriver.WaitResult(dialogTask);

                Assert.True(data.Result);

                // One progress window and one set of sync data serve both syncs.
                ProgressWindow window = new ProgressWindow();
                Sync(window, data);

                // Picks the imported changeset by its commit message; the owner should be the Git
                // commit's author name.
                ChangesetInfo pulled = Plastic.API.FindQuery(repSpec, "find changeset where branch='/main'")
                    .Result[0].Cast<ChangesetInfo>().Single(c => c.Comment == "first in git");
                Assert.Equal("bob", pulled.Owner.Data);

                string wkPath = Path.Combine(home, "wk");
                WorkspaceInfo wkInfo = StandInServer.Workspaces.Create("wk", wkPath, repSpec);
                // Updating the new workspace brings in the imported file, whose content must match
                // the Git commit byte for byte.
                StandInServer.Workspaces.Update(wkInfo);
                Assert.Equal("from git\n", File.ReadAllText(Path.Combine(wkPath, "readme.txt")));

                // The new content is written, the file is checked out and then checked in,
                // creating the changeset the second sync must export.
                File.WriteAllText(Path.Combine(wkPath, "readme.txt"), "from plastic\n");
                StandInServer.Workspaces.Checkout(wkInfo, new[] { Path.Combine(wkPath, "readme.txt") });
                StandInServer.Workspaces.Checkin(wkInfo, new[] { Path.Combine(wkPath, "readme.txt") }, "back to git");

                Sync(window, data);

                // Reads the bare remote through --git-dir. The log shows the subject of master's
                // latest commit, trimmed of its newline, and show prints the file exactly as
                // stored.
                Assert.Equal("back to git", Git(home, "--git-dir=" + remote, "log", "-1", "--format=%s", "master").Trim());
                Assert.Equal("from plastic\n", Git(home, "--git-dir=" + remote, "show", "master:readme.txt"));
            }
        }

        /// <summary>
        /// Starts the sync and pumps UI work until the progress panel reports it finished or 20
        /// seconds pass. The final assert turns a timeout into a test failure instead of a hang.
        /// </summary>
        static void Sync(ProgressWindow window, GitSyncData data)
        {
            SyncWithProgress.Run(window, new ClosingOperation(window), data);

            Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (!window.ProgressPanel.IsProgressOperationFinished && watch.ElapsedMilliseconds < 20000)
                DialogDriver.RunPendingWork();

            Assert.True(window.ProgressPanel.IsProgressOperationFinished);
        }

        /// <summary>
        /// Progress callback for the sync: Close ends the window's progress and Retry does nothing.
        /// </summary>
        class ClosingOperation : IProgressOperation
        {
            internal ClosingOperation(IWorkspaceWindow window)
            {
                mWindow = window;
            }

            void IProgressOperation.Close()
            {
                mWindow.EndProgress();
            }

            void IProgressOperation.Retry()
            {
            }

            readonly IWorkspaceWindow mWindow;
        }

        /// <summary>
        /// Runs git in the given folder with each argument passed as its own list entry, so no
        /// quoting is needed. A non-zero exit fails the test with git's error output as the
        /// message. On success, returns standard output.
        /// </summary>
        internal static string Git(string dir, params string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("git")
            {
                WorkingDirectory = dir,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            foreach (string arg in args)
                startInfo.ArgumentList.Add(arg);

            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, error);
                return output;
            }
        }
    }
}
