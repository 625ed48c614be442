// Stand-in for the GUI library's sync views: named sets of source repositories, each with the
// target repositories it syncs with and the branches excluded for each target, saved in the user
// config folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

using Codice.Client.Common;
using Codice.CM.Common;
using Codice.Utils;

namespace PlasticGui.WorkspaceWindow.Sync
{
    public class SyncView
    {
        public string Name { get; set; }
        // Read from or saved to the store: saving it again replaces its saved entry.
        internal bool IsStored { get; set; }
        public List<SyncReplicationSource> ReplicationSources { get; } = new List<SyncReplicationSource>();

        public SyncView(string name)
        {
            Name = name;
        }
    }

    public class SyncReplicationSource
    {
        public SyncView SyncView { get; private set; }
        public RepositorySpec Repository { get; private set; }
        public List<SyncReplicationTarget> Targets { get; } = new List<SyncReplicationTarget>();

        public SyncReplicationSource(SyncView syncView, RepositorySpec repository)
        {
            SyncView = syncView;
            Repository = repository;
        }

        public void AddReplicationTarget(SyncReplicationTarget target)
        {
            Targets.Add(target);
        }
    }

    public class SyncReplicationTarget
    {
        public SyncView SyncView { get { return SyncReplicationSource.SyncView; } }
        public SyncReplicationSource SyncReplicationSource { get; private set; }
        public RepositorySpec Repository { get; private set; }
        // GUIDs of the branches (of either side) left out of this target's sync.
        public List<Guid> ExcludedBranches { get; } = new List<Guid>();

        public SyncReplicationTarget(SyncReplicationSource source, RepositorySpec repository)
        {
            SyncReplicationSource = source;
            Repository = repository;
        }
    }

    public static class SyncViewDataStore
    {
        public static List<SyncView> ReadSyncViews()
        {
            return Load().Select(ToSyncView).ToList();
        }

        public static void SaveSyncView(SyncView syncView)
        {
            List<SyncViewData> all = Load();

            if (!syncView.IsStored && all.Exists(v => v.Name == syncView.Name))
                throw new CmClientException(PlasticLocalization.GetString(
                    PlasticLocalization.Name.SyncViewAlreadyExistsError, syncView.Name));

            all.RemoveAll(v => v.Name == syncView.Name);
            all.Add(ToData(syncView));
            File.WriteAllText(GetFile(), JsonSerializer.Serialize(all));
            syncView.IsStored = true;
        }

        public static void DeleteSyncView(SyncView syncView)
        {
            List<SyncViewData> all = Load();
            all.RemoveAll(v => v.Name == syncView.Name);
            File.WriteAllText(GetFile(), JsonSerializer.Serialize(all));
        }

        static SyncView ToSyncView(SyncViewData data)
        {
            SyncView result = new SyncView(data.Name) { IsStored = true };

            foreach (SyncSourceData sourceData in data.Sources)
            {
                SyncReplicationSource source = new SyncReplicationSource(result, ParseSpec(sourceData.Repository));
                result.ReplicationSources.Add(source);

                foreach (SyncTargetData targetData in sourceData.Targets)
                {
                    SyncReplicationTarget target = new SyncReplicationTarget(source, ParseSpec(targetData.Repository));
                    target.ExcludedBranches.AddRange(targetData.ExcludedBranches);
                    source.Targets.Add(target);
                }
            }

            return result;
        }

        static SyncViewData ToData(SyncView syncView)
        {
            return new SyncViewData
            {
                Name = syncView.Name,
                Sources = syncView.ReplicationSources.Select(s => new SyncSourceData
                {
                    Repository = s.Repository.ToString(),
                    Targets = s.Targets.Select(t => new SyncTargetData
                    {
                        Repository = t.Repository.ToString(),
                        ExcludedBranches = t.ExcludedBranches.ToList()
                    }).ToList()
                }).ToList()
            };
        }

        static RepositorySpec ParseSpec(string spec)
        {
            return StandInServer.Store.ParseRepSpec(spec, StandInServer.ClientConfiguration.GetServer());
        }

        static List<SyncViewData> Load()
        {
            string file = GetFile();

            if (!File.Exists(file))
                return new List<SyncViewData>();

            return JsonSerializer.Deserialize<List<SyncViewData>>(File.ReadAllText(file));
        }

        static string GetFile()
        {
            return UserConfigFolder.GetConfigFile("syncviews.json");
        }

        class SyncViewData
        {
            public string Name { get; set; }
            public List<SyncSourceData> Sources { get; set; } = new List<SyncSourceData>();
        }

        class SyncSourceData
        {
            public string Repository { get; set; }
            public List<SyncTargetData> Targets { get; set; } = new List<SyncTargetData>();
        }

        class SyncTargetData
        {
            public string Repository { get; set; }
            public List<Guid> ExcludedBranches { get; set; } = new List<Guid>();
        }
    }
}
