// Stand-in for the client library's entries of the user and branch display filters.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.Common;

namespace Codice.Client.BaseCommands.LayoutFilters
{
    public class UserFilterModel
    {
        public SEID User { get; private set; }
        public string Name { get; private set; }

        public static UserFilterModel ToModel(ResolvedUser user)
        {
            return user == null ? null : new UserFilterModel { User = user.User, Name = user.Name };
        }

        public static List<UserFilterModel> ToModel(List<ResolvedUser> users)
        {
            return users.Select(ToModel).ToList();
        }
    }

    public class BranchFilterModel
    {
        public Guid Guid { get; private set; }
        public string Name { get; private set; }
        public bool IsWorkingBranch { get; private set; }

        public static BranchFilterModel ToModel(BranchInfo branch)
        {
            return branch == null ? null
                : new BranchFilterModel { Guid = branch.GUID, Name = branch.Name, IsWorkingBranch = true };
        }

        // The branch explorer's branches, named in full as the other views name them.
        public static List<BranchFilterModel> ToModel(List<BrExBranch> branches, BranchInfo workingBranch)
        {
            return branches.Select(b => new BranchFilterModel
            {
                Guid = b.Guid,
                Name = b.FullName,
                IsWorkingBranch = workingBranch != null && workingBranch.GUID == b.Guid
            }).ToList();
        }

        public static List<BranchFilterModel> ToModel(List<BranchInfo> branches, BranchInfo workingBranch)
        {
            return branches.Select(b => new BranchFilterModel
            {
                Guid = b.GUID,
                Name = b.Name,
                IsWorkingBranch = workingBranch != null && workingBranch.GUID == b.GUID
            }).ToList();
        }
    }
}
