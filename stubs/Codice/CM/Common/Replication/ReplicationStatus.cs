// Stand-in for the client library's replication status: the stage a replication is in, its
// progress within that stage and the error that stopped it.
using System;

namespace Codice.CM.Common.Replication
{
    // Fetch stages sit below 20, push stages from 20 to 37, introduce at 38, then the final ones.
    public enum EnumReplicationStatus
    {
        connecting = 0,
        fetchingMetadata = 10,
        pushingMetadata = 20,
        transferringData = 30,
        introducingData = 38,
        timeout = 39,
        exception = 40,
        finished = 41
    }

    [Flags]
    public enum FetchOptions
    {
        FetchAll = 0,
        FetchNoData = 1
    }

    public class ReplicationStatus
    {
        public EnumReplicationStatus Status { get; set; }
        public int Progress { get; set; }
        public int ChangesetsToIntroduce { get; set; }
        public int IntroducedChangesets { get; set; }
        public Exception ErrorException { get; set; }
    }
}
