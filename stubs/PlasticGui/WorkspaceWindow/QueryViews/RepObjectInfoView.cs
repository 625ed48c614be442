// Stand-in for the GUI library's texts of a code review in the review lists: its title, who it is
// assigned to, and the names of its reviewers.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public static class RepObjectInfoView
    {
        // A review is listed by its title; it is assigned to its assignee, else its owner.
        public static string GetColumnText(RepositorySpec repSpec, ReviewInfo reviewInfo, string columnName)
        {
            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.AssigneeColumn))
            {
                SEID assignee = reviewInfo.Assignee != null && !string.IsNullOrEmpty(reviewInfo.Assignee.Data) ?
                    reviewInfo.Assignee : reviewInfo.Owner;

                return repSpec == null || assignee == null ?
                    string.Empty : Plastic.API.GetUserName(repSpec.Server, assignee);
            }

            if (columnName == PlasticLocalization.GetString(PlasticLocalization.Name.ColumnTitleReviewers))
                return string.Join(", ", GetReviewerNames(repSpec, reviewInfo));

            return reviewInfo.Title ?? string.Empty;
        }

        public static List<string> GetReviewerNames(RepositorySpec repSpec, ReviewInfo reviewInfo)
        {
            if (repSpec == null || reviewInfo.Reviewers == null)
                return new List<string>();

            return reviewInfo.Reviewers.Where(r => r.Reviewer != null)
                .Select(r => Plastic.API.GetUserName(repSpec.Server, r.Reviewer)).ToList();
        }
    }
}
