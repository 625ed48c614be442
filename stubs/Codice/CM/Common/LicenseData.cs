// Stand-in for the client library's licence data as a server answers it. The stand-in server has
// no licence to give, so what it answers is always expired.
using System;

namespace Codice.CM.Common
{
    public enum Edition
    {
        None,
        Personal,
        Team,
        Enterprise,
        Cloud
    }

    public static class LicenseEditionTypes
    {
        public static string GetEditionString(Edition edition)
        {
            return edition.ToString().ToLowerInvariant();
        }
    }

    public class LicenseData
    {
        public int Edition { get; set; }
        public DateTime ExpirationDate { get; set; }
        public bool bIsCommercial { get; set; }
        public bool bIsBuiltinTrial { get; set; }
        public bool bIsExtendedTrial { get; set; }

        public bool IsExpired()
        {
            return ExpirationDate.Date < DateTime.Today;
        }

        public bool IsCommercialLicense()
        {
            return bIsCommercial;
        }

        public bool IsBuiltinTrialLicense()
        {
            return bIsBuiltinTrial;
        }

        public bool IsExtendedTrialLicense()
        {
            return bIsExtendedTrial;
        }

        public int GetRemainingDaysForUser()
        {
            return Math.Max(0, (int)(ExpirationDate.Date - DateTime.Today).TotalDays);
        }

        public bool IsExpiringSoon()
        {
            return !IsExpired() && GetRemainingDaysForUser() <= EXPIRING_SOON_DAYS;
        }

        public bool IsExpiringTomorrow()
        {
            return !IsExpired() && GetRemainingDaysForUser() == 1;
        }

        const int EXPIRING_SOON_DAYS = 15;
    }
}
