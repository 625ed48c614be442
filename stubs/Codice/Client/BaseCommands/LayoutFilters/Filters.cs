// Stand-in for the client library's display filters of the query views and the branch explorer:
// by user, by branch and by date.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.LayoutFilters
{
    public interface IFilter
    {
        string FilterName { get; set; }
    }

    public class UserFilter : IFilter
    {
        public List<SEID> Seids { get; set; }
        public List<string> UserNames { get; set; }
        public string FilterName { get; set; }

        public UserFilter()
        {
        }

        public UserFilter(List<SEID> seids, string filterName)
        {
            Seids = seids;
            UserNames = seids.Select(s => s == null ? null : s.Data).ToList();
            FilterName = filterName;
        }

        public bool Contains(SEID seid)
        {
            return Seids.Contains(seid);
        }

        public void UpdateUserNames(List<ResolvedUser> users)
        {
            UserNames = Seids.Select(s =>
            {
                ResolvedUser user = users.FirstOrDefault(u => Equals(u.User, s));
                return user == null ? (s == null ? null : s.Data) : user.Name;
            }).ToList();
        }
    }

    public class BranchFilter : IFilter
    {
        public List<Guid> BranchGuids { get; set; }
        public List<string> BranchNames { get; set; }
        public string FilterName { get; set; }

        public BranchFilter()
        {
        }

        public BranchFilter(List<Guid> branchGuids, List<string> branchNames, string filterName)
        {
            BranchGuids = branchGuids;
            BranchNames = branchNames;
            FilterName = filterName;
        }

        public bool Contains(Guid branchGuid)
        {
            return BranchGuids.Contains(branchGuid);
        }

        // Branches get renamed; the filter keeps their guids and refreshes the names shown.
        public void UpdateBranchNames(List<BrExBranch> branches)
        {
            UpdateBranchNames(branches.Select(
                b => new BranchInfo { GUID = b.Guid, Name = b.FullName }).ToList());
        }

        public void UpdateBranchNames(List<BranchInfo> branches)
        {
            for (int i = 0; i < BranchGuids.Count; i++)
            {
                BranchInfo branch = branches.FirstOrDefault(b => b.GUID == BranchGuids[i]);

                if (branch != null && i < BranchNames.Count)
                    BranchNames[i] = branch.Name;
            }
        }
    }

    public enum SinceTimeType
    {
        NoFilter,
        OneWeekAgo,
        OneMonthAgo,
        ThreeMonthsAgo,
        SixMonthsAgo,
        OneYearAgo
    }

    public class DateFilter
    {
        public static DateFilter OneMonthAgo
        {
            get { return new DateFilter { SinceTimeType = SinceTimeType.OneMonthAgo }; }
        }

        public SinceTimeType SinceTimeType { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public DateTime? StartDate { get { return GetSinceDate(); } }

        // null when the filter lets every date through
        public DateTime? GetSinceDate()
        {
            DateTime today = DateTime.Today;

            switch (SinceTimeType)
            {
                case SinceTimeType.OneWeekAgo: return today.AddDays(-7);
                case SinceTimeType.OneMonthAgo: return today.AddMonths(-1);
                case SinceTimeType.ThreeMonthsAgo: return today.AddMonths(-3);
                case SinceTimeType.SixMonthsAgo: return today.AddMonths(-6);
                case SinceTimeType.OneYearAgo: return today.AddYears(-1);
                default: return null;
            }
        }
    }
}
