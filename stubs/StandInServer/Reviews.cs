// Stand-in server: the operations on a repository's code reviews and merge requests.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.Common;

namespace StandInServer
{
    public static class Reviews
    {
        public static ReviewInfo Create(
            RepositorySpec repSpec,
            string title,
            string description,
            ObjectType targetType,
            long targetId,
            long destinationBranchId,
            bool isMergeRequest,
            MergeRequestStatus mergeRequestStatus,
            List<SEID> reviewers)
        {
            return Store.Update(repSpec, data =>
            {
                ReviewInfo review = new ReviewInfo
                {
                    Id = data.NewObjectId(),
                    GUID = Guid.NewGuid(),
                    Title = title,
                    Comment = description ?? string.Empty,
                    Owner = new SEID(ClientConfiguration.GetUser()),
                    UtcTimeStamp = DateTime.UtcNow,
                    UtcModifiedTimeStamp = DateTime.UtcNow,
                    RepId = data.Info.Id,
                    TargetType = targetType,
                    TargetId = targetId,
                    MergeDestinationBranchId = destinationBranchId,
                    IsMergeRequest = isMergeRequest,
                    MergeRequestStatus = mergeRequestStatus,
                    Status = (int)CodeReviewStatus.UnderReview,
                    Reviewers = (reviewers ?? new List<SEID>()).Distinct().Select(
                        r => new ReviewerInfo { Reviewer = r, Status = (int)CodeReviewStatus.Pending }).ToList()
                };
                data.Reviews.Add(review);
                return review;
            });
        }

        public static ReviewInfo EditMergeRequestStatus(
            RepositorySpec repSpec, long reviewId, MergeRequestStatus status)
        {
            return Update(repSpec, reviewId, review => review.MergeRequestStatus = status);
        }

        public static ReviewInfo Update(RepositorySpec repSpec, long reviewId, Action<ReviewInfo> change)
        {
            return Store.Update(repSpec, data =>
            {
                ReviewInfo review = Get(data, reviewId);
                change(review);
                review.UtcModifiedTimeStamp = DateTime.UtcNow;
                return review;
            });
        }

        public static ReviewInfo Get(RepositoryData data, long reviewId)
        {
            ReviewInfo result = data.Reviews.FirstOrDefault(r => r.Id == reviewId);

            if (result == null)
                throw new CmClientException("The code review '{0}' does not exist.", reviewId);

            return result;
        }

        // The branches a branch comes from, the farthest first: each branch starts at a
        // changeset of the branch before it.
        public static List<BranchInfo> GetAncestorBranches(RepositorySpec repSpec, long branchId)
        {
            RepositoryData data = Store.Load(repSpec);
            List<BranchInfo> result = new List<BranchInfo>();
            BranchInfo branch = data.Branches.FirstOrDefault(b => b.Id == branchId);

            while (branch != null)
            {
                BranchInfo parent = GetParentBranch(data, branch);

                if (parent == null || result.Contains(parent) || parent.Id == branchId)
                    break;

                result.Insert(0, parent);
                branch = parent;
            }

            return result;
        }

        static BranchInfo GetParentBranch(RepositoryData data, BranchInfo branch)
        {
            ChangesetInfo first = data.Changesets
                .Where(c => c.BranchId == branch.Id)
                .OrderBy(c => c.ChangesetId)
                .FirstOrDefault();

            long baseChangesetId = first != null ? first.ParentId : branch.Changeset;
            ChangesetInfo baseChangeset = data.Changesets.FirstOrDefault(
                c => c.ChangesetId == baseChangesetId);

            if (baseChangeset != null && baseChangeset.BranchId != branch.Id)
                return data.Branches.FirstOrDefault(b => b.Id == baseChangeset.BranchId);

            return data.Branches.FirstOrDefault(b => b.Id == branch.ParentId);
        }
    }
}
