// Stand-in for the client library's repository objects: branches, changesets, labels,
// attribute types and reviews, as the store keeps and returns them.
using System;
using System.Collections.Generic;

namespace Codice.CM.Common
{
    public class RepObjectInfo : ObjectInfo
    {
        public long Id { get; set; }
        public Guid GUID { get; set; }
        public string Comment { get; set; }
        public SEID Owner { get; set; }
        public long FIdOwner { get; set; }
        public long FIdAcl { get; set; }
        public DateTime UtcTimeStamp { get; set; }
        public long RepId { get; set; }

        public DateTime LocalTimeStamp
        {
            get { return UtcTimeStamp.ToLocalTime(); }
        }
    }

    public class BranchInfo : RepObjectInfo
    {
        // Full hierarchical name, such as /main/task.
        public string Name { get; set; }
        public long ParentId { get; set; }
        // Head changeset of the branch.
        public long Changeset { get; set; }
        public bool IsHidden { get; set; }

        public string BranchName
        {
            get { return Name; }
        }

        public long BranchId
        {
            get { return Id; }
        }

        public bool IsMainBranch()
        {
            return Name == "/main";
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public class ChangesetInfo : RepObjectInfo
    {
        public long ChangesetId { get; set; }
        public long BranchId { get; set; }
        public long ParentId { get; set; }
        public string BranchName { get; set; }

        public override string ToString()
        {
            return ChangesetId.ToString();
        }
    }

    public class MarkerInfo : RepObjectInfo
    {
        public string Name { get; set; }
        // Id of the labelled changeset.
        public long Changeset { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class MarkerExtendedInfo : MarkerInfo
    {
        public long BranchId { get; set; }
        public string BranchName { get; set; }
    }

    public class AttributeInfo : RepObjectInfo
    {
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class AttributeRealizationInfo
    {
        public long Id { get; set; }
        public long AttributeId { get; set; }
        public long ObjectId { get; set; }
        public string Value { get; set; }
    }

    public class CodeReviewerInfo
    {
        public SEID Reviewer { get; set; }
        public CodeReviewStatus Status { get; set; }
        public bool IsAuthor { get; set; }
    }

    public class ReviewInfo : RepObjectInfo
    {
        public string Title { get; set; }
        public int Status { get; set; }
        public SEID Assignee { get; set; }
        public long TargetId { get; set; }
        public ObjectType TargetType { get; set; }
        public List<CodeReviewerInfo> Reviewers { get; set; }
        public bool IsMergeRequest { get; set; }
        public MergeRequestStatus MergeRequestStatus { get; set; }
        public long MergeDestinationBranchId { get; set; } = -1;
        public int UserCommentsCount { get; set; }
        public int UnansweredQuestionsCount { get; set; }
        public int UnresolvedChangesCount { get; set; }
        public DateTime UtcModifiedTimeStamp { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public int StatusId
        {
            get { return Status; }
            set { Status = value; }
        }

        public DateTime LocalModifiedTimeStamp
        {
            get { return UtcModifiedTimeStamp.ToLocalTime(); }
        }
    }
}
