// Stand-in for the GUI library's interface of the merge view as the view switcher hands it out.
namespace PlasticGui.WorkspaceWindow.Merge
{
    public interface IMergeView
    {
    }
}
