// Stands in for the client library's xlink branch expansion rule: a source branch mapped to a destination branch.
namespace Codice.CM.Common
{
    public class ExpansionRuleData
    {
        public BranchInfo SourceBranch { get; set; }
        public BranchInfo DestinationBranch { get; set; }
        public bool IsUserDefined { get; set; }
        // a default rule from main to main, which the user is told about
        public bool IsMainMainRuleCreated { get; set; }
    }
}
