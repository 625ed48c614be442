// Stands in for the GUI library's copy-link modes; PlasticGui.GetFilePlasticLink builds the links.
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
