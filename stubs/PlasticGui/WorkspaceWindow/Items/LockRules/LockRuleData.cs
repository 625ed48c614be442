// Stands in for the GUI library's lock rule the user asks for before a lock and checkout: the
// pattern of the files that lock on checkout.
namespace PlasticGui.WorkspaceWindow.Items.LockRules
{
    public class LockRuleData
    {
        public bool Result { get; set; }
        public string Rule { get; set; }
    }

    public interface IGetLockRuleData
    {
        LockRuleData GetLockRuleData(string path);
    }
}
