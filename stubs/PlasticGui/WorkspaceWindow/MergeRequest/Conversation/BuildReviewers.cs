// Stand-in for the GUI library's reviewers of a review as its panels list them: each with the name
// of the user or group and whether it is the review's author.
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.MergeRequest.Conversation
{
    public static class BuildReviewers
    {
        public static List<Reviewer> From(string server, SEID owner, List<CodeReviewerInfo> reviewers)
        {
            if (reviewers == null)
                return new List<Reviewer>();

            return reviewers.Select(r => new Reviewer(
                r, Plastic.API.GetUserName(server, r.Reviewer), r.Reviewer.Equals(owner))).ToList();
        }
    }
}
