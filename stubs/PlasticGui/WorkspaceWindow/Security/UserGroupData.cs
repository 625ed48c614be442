// Stand-in for the GUI library's answer of the user and group picker.
namespace PlasticGui.WorkspaceWindow.Security
{
    public class UserGroupData
    {
        public string Name { get; set; }
        public bool IsGroup { get; set; }
    }
}
