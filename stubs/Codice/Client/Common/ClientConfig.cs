// Stand-in for the client library's configuration: client.conf in the user config folder,
// read once per folder and kept in memory until saved or reset.
using PlasticGui.WorkspaceWindow.Open;

namespace Codice.Client.Common
{
    public class ClientConfigData
    {
        public string WorkspaceServer { get; set; }
        public string User { get; set; }
        public string PendingChangesOnSwitchAction { get; set; }
        public string FindOutputDateFormat { get; set; } = "yyyy/MM/dd HH:mm";
        public bool ServerSideMergeEnabled { get; set; }
        public MergeToolData[] MergeTools { get; set; }
        public ExtensionConfig[] Extensions { get; set; }

        public void SetPendingChangesOnSwitchAction(UserAction action)
        {
            PendingChangesOnSwitchAction = action.ToString();
        }

        public UserAction GetPendingChangesOnSwitchAction()
        {
            UserAction result;
            return System.Enum.TryParse(PendingChangesOnSwitchAction, out result) ? result : UserAction.None;
        }

        public bool IsServerSideMergeEnabled()
        {
            return ServerSideMergeEnabled;
        }
    }

    public class ClientConfig
    {
        public static ClientConfig Get()
        {
            lock (mLock)
            {
                string file = StandInServer.ClientConfiguration.GetFile();

                if (mInstance == null || mInstance.mFile != file)
                    mInstance = new ClientConfig(file, StandInServer.ClientConfiguration.Load());

                return mInstance;
            }
        }

        // Writes client.conf with the server and the user; the server is created when new.
        public static void Configure(string server, string user)
        {
            StandInServer.ClientConfiguration.Configure(server, user);
            Reset();
        }

        public static void Reset()
        {
            lock (mLock)
                mInstance = null;
        }

        public static bool IsConfigured()
        {
            return StandInServer.ClientConfiguration.IsConfigured();
        }

        public ClientConfigData GetClientConfigData()
        {
            return mData;
        }

        public string GetDefaultServer()
        {
            return mData.WorkspaceServer;
        }

        public void Save(ClientConfigData data)
        {
            StandInServer.ClientConfiguration.Save(data);
            mData = data;
        }

        ClientConfig(string file, ClientConfigData data)
        {
            mFile = file;
            mData = data;
        }

        ClientConfigData mData;
        readonly string mFile;

        static ClientConfig mInstance;
        static readonly object mLock = new object();
    }
}
