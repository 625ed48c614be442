// Stand-in for the GUI library's parameters of a code review window opened from outside a
// workspace window: the review, its repository and the tab to show.
using Codice.CM.Common;

namespace PlasticGui
{
    public static class LaunchCodeReviewParameters
    {
        public enum ReviewTab
        {
            Conversation,
            Changes
        }

        public class WindowParameters
        {
            public RepositorySpec RepSpec { get; private set; }
            public ReviewInfo ReviewInfo { get; private set; }
            public ReviewTab ReviewTab { get; private set; }

            public WindowParameters(RepositorySpec repSpec, ReviewInfo reviewInfo, ReviewTab reviewTab)
            {
                RepSpec = repSpec;
                ReviewInfo = reviewInfo;
                ReviewTab = reviewTab;
            }
        }
    }
}
