// Stand-in server: the hidden metadata folder of a workspace (repository, branch, changeset,
// each loaded file's base content, checkouts, additions, moves and pending merge links).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace StandInServer
{
    public class WorkspaceMetadata
    {
        public string Server { get; set; }
        public string Repository { get; set; }
        public string BranchName { get; set; }
        public long ChangesetId { get; set; }
        // workspace path ("/dir/file") -> blob hash of the loaded revision
        public SortedDictionary<string, string> Files { get; set; } =
            new SortedDictionary<string, string>(System.StringComparer.Ordinal);
        public List<string> CheckedOut { get; set; } = new List<string>();
        public List<string> Added { get; set; } = new List<string>();
        public List<MoveData> Moves { get; set; } = new List<MoveData>();
        public List<MergeLinkData> PendingMergeLinks { get; set; } = new List<MergeLinkData>();
        public List<ChangelistData> Changelists { get; set; } = new List<ChangelistData>();
        // workspace paths of the files whose revisions are binary (text otherwise)
        public List<string> BinaryFiles { get; set; } = new List<string>();
        public List<XlinkData> Xlinks { get; set; } = new List<XlinkData>();

        public static bool Exists(string wkPath)
        {
            return File.Exists(GetFile(wkPath));
        }

        public static WorkspaceMetadata Load(string wkPath)
        {
            return JsonSerializer.Deserialize<WorkspaceMetadata>(File.ReadAllText(GetFile(wkPath)));
        }

        public void Save(string wkPath)
        {
            Directory.CreateDirectory(Path.Combine(wkPath, DIRECTORY));
            // A status read running meanwhile (the views' refreshes) never finds a half-written file.
            Store.WriteAtomically(GetFile(wkPath),
                JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        }

        public static void Delete(string wkPath)
        {
            string dir = Path.Combine(wkPath, DIRECTORY);

            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        static string GetFile(string wkPath)
        {
            return Path.Combine(wkPath, DIRECTORY, "workspace.json");
        }

        public const string DIRECTORY = ".plastic";
    }

    public class ChangelistData
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsPersistent { get; set; }
        // workspace paths of the pending changes in it
        public List<string> Paths { get; set; } = new List<string>();
    }

    // a folder of the workspace that loads another repository's changeset
    public class XlinkData
    {
        public string Path { get; set; }
        public string Server { get; set; }
        public string Repository { get; set; }
        public long ChangesetId { get; set; }
        public string Root { get; set; }
        public bool Writable { get; set; }
        public bool RelativeServer { get; set; }
        // source branch guid -> destination branch guid
        public Dictionary<string, string> ExpansionRules { get; set; } = new Dictionary<string, string>();
    }

    public class MoveData
    {
        public string Source { get; set; }
        public string Destination { get; set; }
    }
}
