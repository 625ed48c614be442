// Stand-in for the client library's workspace info: a named workspace and its folder.
using System;
using System.IO;

namespace Codice.CM.Common
{
    public class WorkspaceInfo
    {
        public string Name { get; set; }
        public string ClientPath { get; set; }
        public Guid Id { get; set; }
        public bool IsTemporary { get; set; }
        public bool IsDynamic { get; set; }

        public WorkspaceInfo()
        {
        }

        public WorkspaceInfo(string name, string clientPath)
        {
            Name = name;
            ClientPath = clientPath;
        }

        public override bool Equals(object obj)
        {
            WorkspaceInfo other = obj as WorkspaceInfo;

            if (other == null)
                return false;

            return Normalize(ClientPath) == Normalize(other.ClientPath);
        }

        public override int GetHashCode()
        {
            return Normalize(ClientPath).GetHashCode();
        }

        static string Normalize(string path)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;

            return Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
