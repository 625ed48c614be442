// Stands in for the GUI library's changes that reviews of the working branch ask for and no
// changeset of the branch applied yet (its comment carries "[apply-change:<id>]" once applied).
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.PendingChanges
{
    public static class LoadPendingChangesRequestedInReview
    {
        public static List<CodeReviewCommentInfo> FromCurrentBranch(WorkspaceInfo wkInfo)
        {
            RepositorySpec repSpec = Workspaces.GetRepositorySpec(wkInfo);
            RepositoryData data = Store.Load(repSpec);
            BranchInfo branch = Repository.FindBranch(data, Workspaces.GetMetadata(wkInfo).BranchName);

            if (branch == null)
                return new List<CodeReviewCommentInfo>();

            HashSet<long> reviewIds = new HashSet<long>(data.Reviews
                .Where(r => r.TargetType == ObjectType.Branch && r.TargetId == branch.Id)
                .Select(r => r.Id));

            string branchComments = string.Join("\n", data.Changesets
                .Where(c => c.BranchName == branch.Name).Select(c => c.Comment));

            List<CodeReviewCommentInfo> result = new List<CodeReviewCommentInfo>();

            foreach (ReviewCommentData comment in data.ReviewComments)
            {
                if (!reviewIds.Contains(comment.ReviewId) || comment.ParentId != 0 ||
                    comment.Type != CodeReviewCommentType.ChangeRequest)
                    continue;

                Guid guid = Reviews.GetCommentGuid(repSpec, comment.Id);

                if (branchComments.Contains(string.Format("[apply-change:{0}]", guid.GetShortGuidString())))
                    continue;

                result.Add(new CodeReviewCommentInfo
                {
                    Id = comment.Id,
                    GUID = guid,
                    ReviewId = comment.ReviewId,
                    Owner = new SEID(comment.Owner),
                    Comment = comment.Text,
                    UtcTimeStamp = comment.Date,
                    Type = CodeReviewCommentType.ChangeRequest
                });
            }

            return result;
        }
    }

    public static class CommentWithEllipsis
    {
        public static string Get(string comment)
        {
            if (comment == null || comment.Length <= MAX_LENGTH)
                return comment;

            return comment.Substring(0, MAX_LENGTH) + "...";
        }

        const int MAX_LENGTH = 80;
    }
}
