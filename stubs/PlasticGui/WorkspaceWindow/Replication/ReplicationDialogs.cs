// Stand-in for the GUI library's replication texts: dialog and progress titles and the status
// of a finished run.
using Codice.CM.Common;
using Codice.CM.Common.Replication;

namespace PlasticGui.WorkspaceWindow.Replication
{
    public static class ReplicationDialogs
    {
        public static string GetReplicationDialogTitle(ReplicationType type, BranchInfo branch)
        {
            switch (type)
            {
                case ReplicationType.Push:
                    return string.Format("Push branch {0}", branch.Name);
                case ReplicationType.Pull:
                    return string.Format("Pull branch {0}", branch.Name);
                default:
                    return "Pull a remote branch";
            }
        }

        public static string GetProgressTitle(BranchReplicationData data)
        {
            string branch = data.BranchInfo != null ? data.BranchInfo.Name : data.GUID.ToString();

            return string.Format(
                data.Type == ReplicationType.Push ? "Pushing {0} from {1} to {2}" : "Pulling {0} from {1} to {2}",
                branch, data.SourceRepSpec, data.DestinationRepSpec);
        }

        public static ReplicationStatus BuildOperationFinishedProgress()
        {
            return new ReplicationStatus { Status = EnumReplicationStatus.finished, Progress = 100 };
        }
    }

    public static class ReplicationStatusTranslator
    {
        public static int GetFetchGlobalProgress(EnumReplicationStatus status)
        {
            return (int)status * 100 / (int)EnumReplicationStatus.pushingMetadata;
        }

        public static int GetPushGlobalProgress(EnumReplicationStatus status)
        {
            return ((int)status - (int)EnumReplicationStatus.pushingMetadata) * 100 /
                ((int)EnumReplicationStatus.introducingData - (int)EnumReplicationStatus.pushingMetadata);
        }

        public static bool IsFinalStage(EnumReplicationStatus status)
        {
            return status >= EnumReplicationStatus.timeout;
        }

        public static bool HasDefinedProgress(EnumReplicationStatus status)
        {
            return status == EnumReplicationStatus.introducingData;
        }

        public static string GetCurrentStageCaption(ReplicationStatus status)
        {
            switch (status.Status)
            {
                case EnumReplicationStatus.connecting:
                    return "Connecting...";
                case EnumReplicationStatus.fetchingMetadata:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.FetchLabelLong);
                case EnumReplicationStatus.introducingData:
                    return string.Format("{0} {1} of {2} changesets",
                        PlasticLocalization.GetString(PlasticLocalization.Name.IntroduceLabelLong),
                        status.IntroducedChangesets, status.ChangesetsToIntroduce);
                default:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.PushLabelLong);
            }
        }
    }
}
