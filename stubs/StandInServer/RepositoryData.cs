// Stand-in server: what one repository keeps, saved as one JSON file in its folder.
using System.Collections.Generic;

using Codice.CM.Common;

namespace StandInServer
{
    public class RepositoryData
    {
        public RepositoryInfo Info { get; set; }
        public long NextObjectId { get; set; } = 1;
        public long NextChangesetId { get; set; } = 0;
        public long NextShelveId { get; set; } = 1;

        public List<BranchInfo> Branches { get; set; } = new List<BranchInfo>();
        public List<ChangesetInfo> Changesets { get; set; } = new List<ChangesetInfo>();
        // changeset id -> workspace-relative path ("/dir/file") -> blob hash; "" for a directory
        public Dictionary<long, SortedDictionary<string, string>> Trees { get; set; } =
            new Dictionary<long, SortedDictionary<string, string>>();
        public List<MarkerExtendedInfo> Labels { get; set; } = new List<MarkerExtendedInfo>();
        public List<AttributeInfo> AttributeTypes { get; set; } = new List<AttributeInfo>();
        public List<AttributeRealizationInfo> AttributeValues { get; set; } =
            new List<AttributeRealizationInfo>();
        // shelves are changesets kept off-branch; ChangesetId is the shelve number
        public List<ChangesetInfo> Shelves { get; set; } = new List<ChangesetInfo>();
        public Dictionary<long, SortedDictionary<string, string>> ShelveTrees { get; set; } =
            new Dictionary<long, SortedDictionary<string, string>>();
        public List<MergeLinkData> MergeLinks { get; set; } = new List<MergeLinkData>();
        // changeset id -> the paths it moved: old path -> new path
        public Dictionary<long, Dictionary<string, string>> Moves { get; set; } =
            new Dictionary<long, Dictionary<string, string>>();
        public List<LockData> Locks { get; set; } = new List<LockData>();
        // patterns of the files that are locked when checked out
        public List<string> LockRules { get; set; } = new List<string>();
        public List<ReviewInfo> Reviews { get; set; } = new List<ReviewInfo>();
        public List<ReviewCommentData> ReviewComments { get; set; } = new List<ReviewCommentData>();
        public List<ReviewEventData> ReviewEvents { get; set; } = new List<ReviewEventData>();
        public List<PermissionData> Permissions { get; set; } = new List<PermissionData>();
        public List<SecuredPathInfo> SecuredPaths { get; set; } =
            new List<SecuredPathInfo>();
        public List<ReplicationSourceData> ReplicationSources { get; set; } =
            new List<ReplicationSourceData>();
        public List<ReviewSubscriptionData> ReviewSubscriptions { get; set; } =
            new List<ReviewSubscriptionData>();

        public long NewObjectId()
        {
            return NextObjectId++;
        }
    }

    public class MergeLinkData
    {
        public long SourceChangesetId { get; set; }
        public long DestinationChangesetId { get; set; }
        public string Type { get; set; }
    }

    public class LockData
    {
        public string Path { get; set; }
        public string Owner { get; set; }
        public string BranchName { get; set; }
        public string WorkspaceName { get; set; }
        public System.DateTime Date { get; set; }
        // "Locked" while held; "Retained" once released until its changes reach the main branch
        public string Status { get; set; } = "Locked";
    }

    public class ReviewCommentData
    {
        public long Id { get; set; }
        public long ReviewId { get; set; }
        // the comment this one replies to; 0 for none
        public long ParentId { get; set; }
        public long RevisionId { get; set; }
        public long ChangesetId { get; set; }
        public string Owner { get; set; }
        public string Text { get; set; }
        public System.DateTime Date { get; set; }
        // a line comment's zero-based line as text; null for a comment on no line
        public string Location { get; set; }
        public CodeReviewCommentType Type { get; set; }
        public long AppliedInChangesetId { get; set; } = -1;
        public bool IsDiscarded { get; set; }
    }

    // Something that happened to a review, for its timeline: Kind names the event ("Closed",
    // "Merged", "RenamedTitle", ...); From and To are the values before and after a change.
    public class ReviewEventData
    {
        public long Id { get; set; }
        public long ReviewId { get; set; }
        public string Owner { get; set; }
        public System.DateTime Date { get; set; }
        public string Kind { get; set; }
        public List<string> Users { get; set; } = new List<string>();
        public string From { get; set; }
        public string To { get; set; }
        public long ChangesetId { get; set; } = -1;
    }

    public class ReviewSubscriptionData
    {
        public long ReviewId { get; set; }
        public string User { get; set; }
        // why the user follows the review: "creates", "participates", "watcher"
        public string Reason { get; set; }
    }

    // A repository a branch was last replicated with, in either direction.
    public class ReplicationSourceData
    {
        public System.Guid BranchGuid { get; set; }
        public string Server { get; set; }
        public string Repository { get; set; }
        public System.DateTime UtcDate { get; set; }
    }

    public class PermissionData
    {
        // object spec the entry applies to: "repserver", "rep:<name>", "br:<name>", ...
        public string Object { get; set; }
        public string User { get; set; }
        public bool IsGroup { get; set; }
        public List<string> Allowed { get; set; } = new List<string>();
        public List<string> Denied { get; set; } = new List<string>();
    }

    public class ServerData
    {
        public List<string> Users { get; set; } = new List<string>();
        public Dictionary<string, List<string>> Groups { get; set; } =
            new Dictionary<string, List<string>>();
        public List<PermissionData> Permissions { get; set; } = new List<PermissionData>();
        public long NextRepositoryId { get; set; } = 1;
    }
}
