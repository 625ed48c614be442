// Stand-in for the GUI library's settings file (plasticgui.conf in the user config folder),
// read once and saved on request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Codice.LogWrapper;
using Codice.Utils;

namespace PlasticGui
{
    public class PlasticGuiConfigData
    {
        public bool MergeRequestEnabled { get; set; } = true;
        public bool MergeRequestSidebarExpanded { get; set; } = true;
        public bool ShowShelvesView { get; set; }
        public bool ShowEmptyCommentWarning { get; set; } = true;
        public bool ShowEmptyShelveCommentWarning { get; set; } = true;
        public bool CommitAutoRefresh { get; set; } = true;
        public bool CommitUseChangeLists { get; set; }
        public bool CommitGroupInCategories { get; set; } = true;
        public bool CommitViewAsATree { get; set; } = true;
        public bool CommitAlwaysSelectPrivateFiles { get; set; }
        public bool CommitCheckFileContentForChanged { get; set; }
        // the pending changes view's workspace status options; 0 while the defaults apply
        public int CommitStatusOptions { get; set; }
        public double MovedAllowedChangesPerUnit { get; set; } = 0.2;
        public bool MovedBinMatchingOnlySameExtension { get; set; } = true;
        public bool MovedTxtMatchingOnlySameExtension { get; set; } = true;
        public bool MovedPreferSameNameMatch { get; set; } = true;
        public bool BranchesViewAsATree { get; set; }
        public double EmbeddedBranchesViewDiffsHeightPercent { get; set; } = 50;
        public double EmbeddedBranchExplorerDiffsHeightPercent { get; set; } = 50;
        public double EmbeddedChangesetsViewDiffsHeightPercent { get; set; } = 50;
        public int BrExExpandedOptionsPanels { get; set; }
        public int RecentWorkspacesCount { get; set; } = 5;
        public string LastUsedRepServer { get; set; }
        public bool HandleMetaFiles { get; set; }
        public bool ShouldShowLaunchPlasticOrGluonWindow { get; set; } = true;
        public string LastOpenedWorkspace { get; set; }
        public List<string> RecentWorkspaces { get; set; } = new List<string>();
        public List<WorkspaceLoadedView> LoadedViews { get; set; } = new List<WorkspaceLoadedView>();
    }

    // The view a workspace was last left on.
    public class WorkspaceLoadedView
    {
        public Guid WorkspaceId { get; set; }
        public ViewType View { get; set; }
    }

    public class PlasticGuiConfig
    {
        public PlasticGuiConfigData Configuration { get; private set; }

        public static void SetConfigFile(string fileName)
        {
            mFileName = fileName;
            mInstance = null;
        }

        public static string GetConfigFile()
        {
            return UserConfigFolder.GetConfigFile(mFileName);
        }

        public static PlasticGuiConfig Get()
        {
            lock (mLock)
            {
                if (mInstance == null || mInstance.mFile != GetConfigFile())
                    mInstance = Load(GetConfigFile());

                return mInstance;
            }
        }

        public void Save()
        {
            lock (mLock)
            {
                using (FileStream stream = File.Create(mFile))
                    mSerializer.Serialize(stream, Configuration);
            }
        }

        static PlasticGuiConfig Load(string file)
        {
            PlasticGuiConfig result = new PlasticGuiConfig { mFile = file };
            result.Configuration = new PlasticGuiConfigData();

            if (!File.Exists(file))
                return result;

            try
            {
                using (FileStream stream = File.OpenRead(file))
                    result.Configuration = (PlasticGuiConfigData)mSerializer.Deserialize(stream);
            }
            catch (Exception ex)
            {
                mLog.ErrorFormat("Can't read {0}, using the defaults: {1}", file, ex.Message);
            }

            return result;
        }

        string mFile;

        static PlasticGuiConfig mInstance;
        static string mFileName = "plasticgui.conf";

        static readonly object mLock = new object();
        static readonly XmlSerializer mSerializer = new XmlSerializer(typeof(PlasticGuiConfigData));
        static readonly ILog mLog = LogManager.GetLogger("PlasticGuiConfig");
    }
}
