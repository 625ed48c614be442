// Stands in for the GUI library's announcement banner download; offline, there is no banner.
using Codice.CM.Common;

namespace PlasticGui.Banner
{
    public static class GetBannerContent
    {
        public interface IUpdateBanner
        {
            void ForContent(string bannerContent);
        }

        public static void ForWorkspace(WorkspaceInfo wkInfo, IUpdateBanner updateBanner)
        {
            updateBanner.ForContent(null);
        }
    }
}
