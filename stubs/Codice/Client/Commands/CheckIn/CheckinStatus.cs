// Stands in for the client library's progress snapshot of a checkin: its stage, the bytes sent
// of the total, and the block being uploaded.
namespace Codice.Client.Commands.CheckIn
{
    // in the order a checkin goes through them
    public enum EnumCheckinStatus
    {
        Unknown,
        CurrentChangeAdd,
        ResolvingChanges,
        Uploading,
        CheckinComplete,
        Finished
    }

    public class CheckinBlock
    {
        public string FilePath { get; set; }
        public long UploadedSize { get; set; }
        public long BlockSize { get; set; }
    }

    public class CheckinStatus
    {
        public EnumCheckinStatus Status { get; set; }
        public string StatusString { get; set; }
        public long TransferredSize { get; set; }
        public long TotalSize { get; set; }
        public CheckinBlock CurrentCheckinBlock { get; set; } = new CheckinBlock();
    }
}
