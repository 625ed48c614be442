// Stand-in server: the operations on a repository's code reviews and merge requests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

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
                    Status = (int)CodeReviewStatus.Pending,
                    Reviewers = (reviewers ?? new List<SEID>()).Distinct().Select(
                        r => new CodeReviewerInfo { Reviewer = r, Status = CodeReviewStatus.Pending }).ToList()
                };
                data.Reviews.Add(review);
                Subscribe(data, review.Id, review.Owner.Data, CREATES);

                if (isMergeRequest)
                    AddEvent(data, review.Id, mergeRequestStatus == MergeRequestStatus.Draft ? "NotReady" : "Open");

                if (review.Reviewers.Count > 0)
                    AddEvent(data, review.Id, "RequestedReviewFromOthers").Users =
                        review.Reviewers.Select(r => r.Reviewer.Data).ToList();

                return review;
            });
        }

        // A merged request keeps the changeset that merged it.
        public static ReviewInfo EditMergeRequestStatus(
            RepositorySpec repSpec, long reviewId, MergeRequestStatus status, long mergeChangesetId = -1)
        {
            return Update(repSpec, reviewId, (data, review) =>
            {
                AddEvent(data, reviewId, GetStatusEvent(review.MergeRequestStatus, status)).ChangesetId =
                    mergeChangesetId;
                review.MergeRequestStatus = status;
            });
        }

        static string GetStatusEvent(MergeRequestStatus previous, MergeRequestStatus status)
        {
            switch (status)
            {
                case MergeRequestStatus.Draft:
                    return "NotReady";
                case MergeRequestStatus.Closed:
                case MergeRequestStatus.Merged:
                    return status.ToString();
                default:
                    return previous == MergeRequestStatus.Closed ? "Reopened" :
                        previous == MergeRequestStatus.Draft ? "Ready" : "Open";
            }
        }

        // A merge of a branch into the destination of its merge request merges the request.
        public static void MarkMerged(RepositoryData data, ChangesetInfo merge, long sourceChangesetId)
        {
            ChangesetInfo source = data.Changesets.FirstOrDefault(c => c.ChangesetId == sourceChangesetId);

            if (source == null)
                return;

            foreach (ReviewInfo review in data.Reviews.Where(r => r.IsMergeRequest &&
                r.TargetType == ObjectType.Branch && r.TargetId == source.BranchId &&
                r.MergeDestinationBranchId == merge.BranchId &&
                r.MergeRequestStatus != MergeRequestStatus.Merged &&
                r.MergeRequestStatus != MergeRequestStatus.Closed))
            {
                review.MergeRequestStatus = MergeRequestStatus.Merged;
                AddEvent(data, review.Id, "Merged").ChangesetId = merge.ChangesetId;
            }
        }

        // A changeset whose comment names a change request of a review of its branch
        // ("[apply-change:<short id>]") applies it.
        public static void MarkAppliedChanges(RepositorySpec repSpec, RepositoryData data, ChangesetInfo changeset)
        {
            HashSet<long> reviewIds = new HashSet<long>(data.Reviews
                .Where(r => r.TargetType == ObjectType.Branch && r.TargetId == changeset.BranchId)
                .Select(r => r.Id));

            foreach (ReviewCommentData comment in data.ReviewComments.Where(c => reviewIds.Contains(c.ReviewId) &&
                c.ParentId == 0 && c.Type == CodeReviewCommentType.ChangeRequest && c.AppliedInChangesetId == -1))
            {
                if (changeset.Comment.Contains(string.Format(
                        "[apply-change:{0}]", GetCommentGuid(repSpec, comment.Id).GetShortGuidString())))
                    comment.AppliedInChangesetId = changeset.ChangesetId;
            }
        }

        // The stand-in's comments have no guid of their own: one is made from the comment.
        public static Guid GetCommentGuid(RepositorySpec repSpec, long commentId)
        {
            using (MD5 md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(repSpec + "/" + commentId)));
        }

        public static ReviewInfo UpdateTitle(RepositorySpec repSpec, long reviewId, string title)
        {
            return Update(repSpec, reviewId, (data, review) =>
            {
                ReviewEventData renamed = AddEvent(data, reviewId, "RenamedTitle");
                renamed.From = review.Title;
                renamed.To = title;
                review.Title = title;
            });
        }

        public static ReviewInfo UpdateDescription(RepositorySpec repSpec, long reviewId, string description)
        {
            return Update(repSpec, reviewId, review => review.Comment = description);
        }

        public static ReviewInfo UpdateDestination(
            RepositorySpec repSpec, long reviewId, long destinationBranchId)
        {
            return Update(repSpec, reviewId, (data, review) =>
            {
                ReviewEventData changed = AddEvent(data, reviewId, "ChangedDestination");
                changed.From = data.Branches.FirstOrDefault(b => b.Id == review.MergeDestinationBranchId)?.Name;
                changed.To = data.Branches.FirstOrDefault(b => b.Id == destinationBranchId)?.Name;
                review.MergeDestinationBranchId = destinationBranchId;
            });
        }

        public static ReviewInfo AddReviewer(RepositorySpec repSpec, long reviewId, SEID reviewer)
        {
            return Update(repSpec, reviewId, (data, review) =>
            {
                if (review.Reviewers.Any(r => r.Reviewer.Equals(reviewer)))
                    return;

                review.Reviewers.Add(new CodeReviewerInfo { Reviewer = reviewer, Status = CodeReviewStatus.Pending });
                AddEvent(data, reviewId, "RequestedReviewFromOthers").Users.Add(reviewer.Data);
            });
        }

        public static ReviewInfo RemoveReviewer(RepositorySpec repSpec, long reviewId, SEID reviewer)
        {
            return Update(repSpec, reviewId, review =>
            {
                review.Reviewers.RemoveAll(r => r.Reviewer.Equals(reviewer));
                UpdateReviewStatus(review);
            });
        }

        // Asks a reviewer to review again: their vote goes back to pending.
        public static ReviewInfo ReRequestReview(RepositorySpec repSpec, long reviewId, SEID reviewer)
        {
            return Update(repSpec, reviewId, (data, review) =>
            {
                CodeReviewerInfo info = review.Reviewers.FirstOrDefault(r => r.Reviewer.Equals(reviewer));

                if (info == null)
                    throw new CmClientException("{0} is not a reviewer of the code review.", reviewer.Data);

                info.Status = CodeReviewStatus.Pending;
                UpdateReviewStatus(review);
                AddEvent(data, reviewId, "RequestedReviewFromOthers").Users.Add(reviewer.Data);
            });
        }

        // The user's own vote, with an optional comment kept in the review's conversation; a user
        // who was not a reviewer becomes one.
        public static ReviewInfo SetReviewerStatus(
            RepositorySpec repSpec, long reviewId, string user, CodeReviewStatus status, string comment)
        {
            return Store.Update(repSpec, data =>
            {
                ReviewInfo review = Get(data, reviewId);
                SEID seid = new SEID(user);
                CodeReviewerInfo info = review.Reviewers.FirstOrDefault(r => r.Reviewer.Equals(seid));

                if (info == null)
                {
                    info = new CodeReviewerInfo { Reviewer = seid };
                    review.Reviewers.Add(info);
                }

                info.Status = status;
                UpdateReviewStatus(review);
                review.UtcModifiedTimeStamp = DateTime.UtcNow;

                if (status == CodeReviewStatus.Approved || status == CodeReviewStatus.Rejected)
                    AddEvent(data, reviewId, status == CodeReviewStatus.Approved ? "ReviewAccepted" : "ReviewRejected",
                        user);

                if (!string.IsNullOrWhiteSpace(comment))
                {
                    data.ReviewComments.Add(new ReviewCommentData
                    {
                        Id = data.NewObjectId(),
                        ReviewId = reviewId,
                        Owner = user,
                        Text = comment,
                        Date = DateTime.UtcNow
                    });
                    review.UserCommentsCount++;
                }

                Subscribe(data, reviewId, user, PARTICIPATES);
                return review;
            });
        }

        public static ReviewCommentData AddComment(
            RepositorySpec repSpec, long reviewId, string user, string text, long parentId)
        {
            return Store.Update(repSpec, data =>
            {
                ReviewInfo review = Get(data, reviewId);

                if (parentId != 0 && !data.ReviewComments.Any(c => c.Id == parentId && c.ReviewId == reviewId))
                    throw new CmClientException("The comment '{0}' does not exist.", parentId);

                ReviewCommentData comment = new ReviewCommentData
                {
                    Id = data.NewObjectId(),
                    ReviewId = reviewId,
                    ParentId = parentId,
                    Owner = user,
                    Text = text,
                    Date = DateTime.UtcNow
                };
                data.ReviewComments.Add(comment);
                review.UserCommentsCount++;
                review.UtcModifiedTimeStamp = DateTime.UtcNow;
                Subscribe(data, reviewId, user, PARTICIPATES);
                return comment;
            });
        }

        // A comment on a line of a revision; a reply keeps its parent's place.
        public static ReviewCommentData AddLineComment(
            RepositorySpec repSpec, long reviewId, string user, string text, long parentId,
            long revisionId, long changesetId, string location, CodeReviewCommentType type)
        {
            ReviewCommentData added = AddComment(repSpec, reviewId, user, text, parentId);

            return Store.Update(repSpec, data =>
            {
                ReviewCommentData comment = data.ReviewComments.First(c => c.Id == added.Id);
                comment.RevisionId = revisionId;
                comment.ChangesetId = changesetId;
                comment.Location = location;
                comment.Type = type;
                return comment;
            });
        }

        public static void EditLineComment(
            RepositorySpec repSpec, long commentId, string user, string text, CodeReviewCommentType type)
        {
            Store.Update(repSpec, data =>
            {
                ReviewCommentData comment = GetOwnComment(data, commentId, user);
                comment.Text = text;
                comment.Type = type;
                return comment;
            });
        }

        // A question or change request set aside: it no longer waits for an answer or a change.
        public static void DiscardComment(RepositorySpec repSpec, long commentId)
        {
            Store.Update(repSpec, data =>
            {
                ReviewCommentData comment = data.ReviewComments.FirstOrDefault(c => c.Id == commentId);

                if (comment == null)
                    throw new CmClientException("The comment '{0}' does not exist.", commentId);

                comment.IsDiscarded = true;
                return comment;
            });
        }

        public static void EditComment(RepositorySpec repSpec, long commentId, string user, string text)
        {
            Store.Update(repSpec, data =>
            {
                ReviewCommentData comment = GetOwnComment(data, commentId, user);
                comment.Text = text;
                return comment;
            });
        }

        // A comment goes with its replies.
        public static void DeleteComment(RepositorySpec repSpec, long commentId, string user)
        {
            Store.Update(repSpec, data =>
            {
                ReviewCommentData comment = GetOwnComment(data, commentId, user);
                List<long> deleted = new List<long> { comment.Id };

                for (int i = 0; i < deleted.Count; i++)
                    deleted.AddRange(data.ReviewComments.Where(c => c.ParentId == deleted[i]).Select(c => c.Id));

                data.ReviewComments.RemoveAll(c => deleted.Contains(c.Id));

                ReviewInfo review = data.Reviews.FirstOrDefault(r => r.Id == comment.ReviewId);

                if (review != null)
                    review.UserCommentsCount = Math.Max(0, review.UserCommentsCount - deleted.Count);

                return comment;
            });
        }

        static ReviewCommentData GetOwnComment(RepositoryData data, long commentId, string user)
        {
            ReviewCommentData comment = data.ReviewComments.FirstOrDefault(c => c.Id == commentId);

            if (comment == null)
                throw new CmClientException("The comment '{0}' does not exist.", commentId);

            if (comment.Owner != user)
                throw new CmClientException("Only {0} can change the comment.", comment.Owner);

            return comment;
        }

        public static ReviewSubscriptionData GetSubscription(RepositorySpec repSpec, long reviewId, string user)
        {
            return Store.Load(repSpec).ReviewSubscriptions.FirstOrDefault(
                s => s.ReviewId == reviewId && s.User == user);
        }

        public static void Subscribe(RepositorySpec repSpec, long reviewId, string user)
        {
            Store.Update(repSpec, data =>
            {
                Get(data, reviewId);
                Subscribe(data, reviewId, user, WATCHER);
                return data;
            });
        }

        public static void Unsubscribe(RepositorySpec repSpec, long reviewId, string user)
        {
            Store.Update(repSpec, data =>
                data.ReviewSubscriptions.RemoveAll(s => s.ReviewId == reviewId && s.User == user));
        }

        static void Subscribe(RepositoryData data, long reviewId, string user, string reason)
        {
            if (data.ReviewSubscriptions.Any(s => s.ReviewId == reviewId && s.User == user))
                return;

            data.ReviewSubscriptions.Add(new ReviewSubscriptionData
            {
                ReviewId = reviewId,
                User = user,
                Reason = reason
            });
        }

        // The review's status, in the words its merge card reads: any change request rejects it,
        // all reviewers approving approves it, else it is pending.
        static void UpdateReviewStatus(ReviewInfo review)
        {
            if (review.Reviewers.Any(r => r.Status == CodeReviewStatus.Rejected))
            {
                review.Status = (int)CodeReviewStatus.Rejected;
                return;
            }

            review.Status = review.Reviewers.Count > 0 && review.Reviewers.All(
                r => r.Status == CodeReviewStatus.Approved)
                ? (int)CodeReviewStatus.Approved
                : (int)CodeReviewStatus.Pending;
        }

        public static ReviewInfo Update(RepositorySpec repSpec, long reviewId, Action<ReviewInfo> change)
        {
            return Update(repSpec, reviewId, (data, review) => change(review));
        }

        static ReviewInfo Update(RepositorySpec repSpec, long reviewId, Action<RepositoryData, ReviewInfo> change)
        {
            return Store.Update(repSpec, data =>
            {
                ReviewInfo review = Get(data, reviewId);
                change(data, review);
                review.UtcModifiedTimeStamp = DateTime.UtcNow;
                return review;
            });
        }

        // An event of the review's timeline, by the current user unless told.
        static ReviewEventData AddEvent(RepositoryData data, long reviewId, string kind, string owner = null)
        {
            ReviewEventData result = new ReviewEventData
            {
                Id = data.NewObjectId(),
                ReviewId = reviewId,
                Owner = owner ?? ClientConfiguration.GetUser(),
                Date = DateTime.UtcNow,
                Kind = kind
            };
            data.ReviewEvents.Add(result);
            return result;
        }

        // Whether merging the source branch's head into the destination's would conflict.
        public static bool HasMergeConflicts(RepositoryData data, BranchInfo source, BranchInfo destination)
        {
            long ancestor = Merges.FindCommonAncestor(data, source.Changeset, destination.Changeset);

            if (ancestor < 0)
                return false;

            return Merges.Calculate(
                Merges.GetTree(data, ancestor),
                Merges.GetTree(data, source.Changeset),
                Merges.GetTree(data, destination.Changeset)).Any(
                    item => item.Kind != MergeItemKind.Added &&
                            item.Kind != MergeItemKind.Changed &&
                            item.Kind != MergeItemKind.Deleted);
        }

        // The merge requests of the branch tell it was hidden or shown again.
        public static void HideBranch(RepositorySpec repSpec, long branchId, bool isHidden = true)
        {
            Store.Update(repSpec, data =>
            {
                BranchInfo branch = data.Branches.FirstOrDefault(b => b.Id == branchId);

                if (branch == null)
                    throw new CmClientException("The branch '{0}' does not exist.", branchId);

                branch.IsHidden = isHidden;

                foreach (ReviewInfo review in data.Reviews.Where(
                    r => r.IsMergeRequest && r.TargetType == ObjectType.Branch && r.TargetId == branchId))
                {
                    AddEvent(data, review.Id, isHidden ? "HideBranch" : "ShowBranch").To =
                        data.Branches.FirstOrDefault(b => b.Id == review.MergeDestinationBranchId)?.Name;
                }

                return branch;
            });
        }

        public const string CREATES = "creates";
        public const string PARTICIPATES = "participates";
        public const string WATCHER = "watcher";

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
