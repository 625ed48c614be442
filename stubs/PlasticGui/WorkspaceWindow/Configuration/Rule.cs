// Stand-in for the GUI library's branch explorer rule: an inclusion or exclusion filter, or a
// conditional format that colours the branches, changesets or labels its query finds.
namespace PlasticGui.WorkspaceWindow.Configuration
{
    public class Rule
    {
        public enum Type
        {
            Inclusion,
            Exclusion,
            BranchesPendingMerges,
            ActiveBranch,
            Custom
        }

        public enum FormattedObject
        {
            Branch,
            Changeset,
            Label
        }

        public Type RuleType { get; set; }
        public FormattedObject Target { get; set; }
        public bool IsEnabled { get; set; } = true;
        // the conditions of a "find <object> where ..." query
        public string Query { get; set; }
        // a signed ARGB value
        public int Color { get; set; }
    }
}
