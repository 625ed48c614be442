// Stand-in for the GUI library's way to name an item of a diff list across refills: its item id
// and, when known, its path.
using Codice.CM.Common;

namespace PlasticGui.Diff
{
    public class DiffViewEntryDescriptor
    {
        public long ItemId { get; private set; }
        public string Path { get; private set; }

        public DiffViewEntryDescriptor(long itemId, string path)
        {
            ItemId = itemId;
            Path = path;
        }

        public bool Matches(string path)
        {
            if (Path != null)
                return Path == path;

            return StandInServer.Revisions.GetItemId(path) == ItemId;
        }
    }

    public static class DiffViewEntryUtils
    {
        public static DiffViewEntryDescriptor GetItemDescriptorFromEntry(DiffViewEntry entry)
        {
            if (entry == null)
                return null;

            return new DiffViewEntryDescriptor(StandInServer.Revisions.GetItemId(entry.Path), entry.Path);
        }
    }
}
