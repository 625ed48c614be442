// Stands in for the GUI library's kinds of link to a workspace item: as it is, or pinned to the
// working branch or changeset.
namespace PlasticGui.WorkspaceWindow.Items
{
    // the menu names each mode by what it links to, the operation by the revision it pins
    public enum CopyLinkMode
    {
        OnRepository,
        OnCurrentBranch,
        OnCurrentChangeset,
        FromSelectedView = OnRepository,
        AtWorkingBranch = OnCurrentBranch,
        AtWorkingChangeset = OnCurrentChangeset
    }
}
