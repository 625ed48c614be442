// Stands in for the GUI library's web addresses of the vendor's pages (placeholder hosts).
namespace PlasticGui
{
    public static class UnityUrl
    {
        public static class UnityWebsite
        {
            public static string DevOps()
            {
                return "https://www.vendor.example/devops";
            }
        }

        public static class Documentation
        {
            public static string SmartLocks()
            {
                return "https://docs.vendor.example/devops/smart-locks";
            }
        }

        public static class UnityDashboard
        {
            public static class Plastic
            {
                public static string Get()
                {
                    return "https://dashboard.vendor.example/devops";
                }

                public static string GetForConfigureOrganizationSettings(string organization)
                {
                    return Get() + "/organizations/" + System.Uri.EscapeDataString(organization) + "/settings";
                }

                public static string GetForConfigureRepositorySettings(
                    string organization, string projectGuid, string repositoryName)
                {
                    return Get() + "/organizations/" + System.Uri.EscapeDataString(organization) +
                        "/projects/" + projectGuid + "/repositories/" +
                        System.Uri.EscapeDataString(repositoryName) + "/settings";
                }
            }
        }
    }
}
