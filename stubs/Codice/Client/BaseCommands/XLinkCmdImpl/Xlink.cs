// Stands in for the client library's xlink: a workspace folder that loads another repository's
// changeset, and what its creation or edition asks for.
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.XLinkCmdImpl
{
    public class Xlink
    {
        public string Name { get; set; }
        public RepositorySpec RepSpec { get; set; }
        public Guid ChangesetGuid { get; set; }
        // the folder of the target repository it loads
        public string Root { get; set; }
        public bool Writable { get; set; }
        public bool RelativeServer { get; set; }
        public List<ExpansionRuleData> ExpansionRules { get; set; }
    }

    public class XlinkParams
    {
        public WorkspaceInfo wkInfo;
        public string path;
        public string rootPath;
        public RepositoryInfo parentRepInfo;
        public ChangesetSpec csetSpec;
        public bool bWritable;
        public bool bRelativeServer;
        public bool bRelativeRepository;
        public List<ExpansionRuleData> expansionRules;
    }
}
