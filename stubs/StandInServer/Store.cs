// Stand-in server: servers and repositories kept as folders under the user config folder,
// each repository as one JSON file plus blobs/<hash> for file contents.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Utils;

namespace StandInServer
{
    /// <summary>
    /// Keeps every server as a folder under the user config folder, so nothing goes over the
    /// network. A server counts as reachable whenever its folder exists. Each repository is one
    /// JSON file plus a blobs folder of contents named by their SHA-1. One static lock serializes
    /// creating, renaming, deleting and the load-change-save of Update. PutBlob and GetBlob run
    /// without that lock.
    /// </summary>
    public static class Store
    {
        public static string GetServersDirectory()
        {
            return Path.Combine(UserConfigFolder.GetConfigDirectory(), "servers");
        }

        public static void CreateServer(string server)
        {
            Directory.CreateDirectory(GetServerDirectory(server));

            lock (mLock)
            {
                if (!File.Exists(GetServerFile(server)))
                    SaveServer(server, new ServerData());
            }
        }

        public static bool ServerExists(string server)
        {
            return !string.IsNullOrEmpty(server) && Directory.Exists(GetServerDirectory(server));
        }

        public static ServerData LoadServer(string server)
        {
            CheckServer(server);

            string file = GetServerFile(server);

            if (!File.Exists(file))
                return new ServerData();

            return JsonSerializer.Deserialize<ServerData>(File.ReadAllText(file), mJsonOptions);
        }

        public static void SaveServer(string server, ServerData data)
        {
            WriteAtomically(GetServerFile(server), JsonSerializer.Serialize(data, mJsonOptions));
        }

        // Readers on other threads see the old file or the new one, never a half-written one.
        internal static void WriteAtomically(string file, string text)
        {
            string temp = file + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temp, text);
            File.Move(temp, file, true);
        }

        public static List<RepositoryInfo> GetRepositories(string server)
        {
            CheckServer(server);

            List<RepositoryInfo> result = new List<RepositoryInfo>();

            // Under the lock: a rename moves a repository's folder between the listing and the read.
            lock (mLock)
            {
                foreach (string dir in Directory.GetDirectories(GetServerDirectory(server)))
                {
                    string file = Path.Combine(dir, REPOSITORY_FILE);

                    if (File.Exists(file))
                        result.Add(Load(file).Info);
                }
            }

            return result.OrderBy(r => r.Id).ToList();
        }

        public static RepositoryInfo CreateRepository(string server, string name)
        {
            lock (mLock)
            {
                ServerData serverData = LoadServer(server);

                string dir = GetRepositoryDirectory(server, name);

                if (File.Exists(Path.Combine(dir, REPOSITORY_FILE)))
                    throw new CmClientException("The repository {0} already exists.", name);

                RepositoryData data = new RepositoryData();
                data.Info = new RepositoryInfo
                {
                    Id = serverData.NextRepositoryId++,
                    Name = name,
                    Server = server,
                    GUID = Guid.NewGuid()
                };
                SaveServer(server, serverData);

                string owner = ClientConfiguration.GetUser();

                BranchInfo main = new BranchInfo
                {
                    Id = data.NewObjectId(),
                    GUID = WellKnownGuids.MainBranch,
                    Name = "/main",
                    Comment = string.Empty,
                    Owner = new SEID(owner),
                    UtcTimeStamp = DateTime.UtcNow,
                    RepId = data.Info.Id,
                    ParentId = -1
                };
                data.Branches.Add(main);

                ChangesetInfo root = new ChangesetInfo
                {
                    Id = data.NewObjectId(),
                    GUID = Guid.NewGuid(),
                    ChangesetId = data.NextChangesetId++,
                    BranchId = main.Id,
                    BranchName = main.Name,
                    ParentId = -1,
                    Comment = "Root dir",
                    Owner = new SEID(owner),
                    UtcTimeStamp = DateTime.UtcNow,
                    RepId = data.Info.Id
                };
                data.Changesets.Add(root);
                data.Trees[root.ChangesetId] = new SortedDictionary<string, string>(StringComparer.Ordinal);
                main.Changeset = root.ChangesetId;

                Directory.CreateDirectory(Path.Combine(dir, BLOBS_DIR));
                Save(server, name, data);
                return data.Info;
            }
        }

        public static void DeleteRepository(RepositorySpec repSpec)
        {
            lock (mLock)
            {
                CheckRepository(repSpec);
                Directory.Delete(GetRepositoryDirectory(repSpec.Server, repSpec.Name), true);
            }
        }

        public static void RenameRepository(RepositorySpec repSpec, string newName)
        {
            lock (mLock)
            {
                if (Directory.Exists(GetRepositoryDirectory(repSpec.Server, newName)))
                    throw new CmClientException("The repository {0} already exists.", newName);

                RepositoryData data = Load(repSpec);
                data.Info.Name = newName;
                Directory.Move(
                    GetRepositoryDirectory(repSpec.Server, repSpec.Name),
                    GetRepositoryDirectory(repSpec.Server, newName));
                Save(repSpec.Server, newName, data);
            }
        }

        public static RepositoryData Load(RepositorySpec repSpec)
        {
            lock (mLock)
            {
                CheckRepository(repSpec);
                return Load(Path.Combine(
                    GetRepositoryDirectory(repSpec.Server, repSpec.Name), REPOSITORY_FILE));
            }
        }

        // Runs a change over the repository's data and saves it, under the store's lock.
        public static T Update<T>(RepositorySpec repSpec, Func<RepositoryData, T> change)
        {
            lock (mLock)
            {
                RepositoryData data = Load(repSpec);
                T result = change(data);
                Save(repSpec.Server, repSpec.Name, data);
                return result;
            }
        }

        public static string PutBlob(RepositorySpec repSpec, byte[] content)
        {
            string hash = Convert.ToHexString(SHA1.HashData(content)).ToLowerInvariant();
            string dir = Path.Combine(GetRepositoryDirectory(repSpec.Server, repSpec.Name), BLOBS_DIR);
            Directory.CreateDirectory(dir);

            string file = Path.Combine(dir, hash);

            if (!File.Exists(file))
                File.WriteAllBytes(file, content);

            return hash;
        }

        public static byte[] GetBlob(RepositorySpec repSpec, string hash)
        {
            return File.ReadAllBytes(Path.Combine(
                GetRepositoryDirectory(repSpec.Server, repSpec.Name), BLOBS_DIR, hash));
        }

        public static string HashFile(string path)
        {
            using (FileStream stream = File.OpenRead(path))
                return Convert.ToHexString(SHA1.HashData(stream)).ToLowerInvariant();
        }

        public static RepositorySpec ParseRepSpec(string spec, string defaultServer)
        {
            int at = spec.IndexOf('@');

            if (at < 0)
                return RepositorySpec.BuildFromNameAndResolvedServer(spec, defaultServer);

            return RepositorySpec.BuildFromNameAndResolvedServer(
                spec.Substring(0, at), spec.Substring(at + 1));
        }

        public static void CheckRepository(RepositorySpec repSpec)
        {
            CheckServer(repSpec.Server);

            if (!File.Exists(Path.Combine(
                    GetRepositoryDirectory(repSpec.Server, repSpec.Name), REPOSITORY_FILE)))
                throw new CmClientException("The repository '{0}' does not exist.", repSpec);
        }

        static void CheckServer(string server)
        {
            if (!ServerExists(server))
                throw new CmClientException("Unable to connect to server '{0}'.", server);
        }

        static RepositoryData Load(string file)
        {
            return JsonSerializer.Deserialize<RepositoryData>(File.ReadAllText(file), mJsonOptions);
        }

        static void Save(string server, string name, RepositoryData data)
        {
            string dir = GetRepositoryDirectory(server, name);
            Directory.CreateDirectory(dir);
            WriteAtomically(
                Path.Combine(dir, REPOSITORY_FILE), JsonSerializer.Serialize(data, mJsonOptions));
        }

        static string GetServerDirectory(string server)
        {
            return Path.Combine(GetServersDirectory(), server);
        }

        static string GetServerFile(string server)
        {
            return Path.Combine(GetServerDirectory(server), SERVER_FILE);
        }

        static string GetRepositoryDirectory(string server, string name)
        {
            return Path.Combine(GetServerDirectory(server), name);
        }

        static readonly object mLock = new object();
        static readonly JsonSerializerOptions mJsonOptions = new JsonSerializerOptions
        {
            WriteIndented = true
        };

        const string REPOSITORY_FILE = "repository.json";
        const string SERVER_FILE = "server.json";
        const string BLOBS_DIR = "blobs";
    }
}
