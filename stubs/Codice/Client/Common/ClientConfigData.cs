// Stand-in for the client library's client.conf settings object: the settings the GUI reads
// and changes, kept in client.conf by the stand-in server.
using System;

namespace Codice.Client.Common
{
    public enum UserAction
    {
        Ask,
        Stash
    }

    public class ClientConfigData
    {
        public UserAction GetPendingChangesOnSwitchAction()
        {
            return mPendingChangesOnSwitchAction;
        }

        public void SetPendingChangesOnSwitchAction(UserAction action)
        {
            mPendingChangesOnSwitchAction = action;
        }

        internal static ClientConfigData Read()
        {
            ClientConfigData result = new ClientConfigData();
            UserAction action;

            if (Enum.TryParse(StandInServer.ClientConfiguration.ReadSetting(
                    PENDING_CHANGES_ON_SWITCH_ACTION), out action))
                result.mPendingChangesOnSwitchAction = action;

            return result;
        }

        internal void Write()
        {
            StandInServer.ClientConfiguration.WriteSetting(
                PENDING_CHANGES_ON_SWITCH_ACTION, mPendingChangesOnSwitchAction.ToString());
        }

        UserAction mPendingChangesOnSwitchAction = UserAction.Ask;

        const string PENDING_CHANGES_ON_SWITCH_ACTION = "PendingChangesOnSwitchAction";
    }
}
