// Stands in for the GUI library's opening of a repository revision: its content in a temporary file, opened with the desktop's application for it.
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.BaseCommands.Merge;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Open;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public static class OpenRevision
    {
        public static void ForDifference(RepositorySpec repSpec, ConflictContributorDiff difference)
        {
            if (difference.RevInfo == null || difference.RevInfo.Hash == null)
                return;

            string tempDir = Path.Combine(Path.GetTempPath(), "revision-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            string path = Path.Combine(tempDir, Path.GetFileName(difference.Path));
            File.WriteAllBytes(path, Store.GetBlob(repSpec, difference.RevInfo.Hash));

            OpenOperation.Open(new List<string> { path });
        }
    }
}
