// Stand-in for the GUI library's question asked before a switch carries pending changes along.
namespace PlasticGui.WorkspaceWindow.Update.SwitchController
{
    public interface IContinueWithPendingChangesQuestioner
    {
        bool Confirm();
    }

    public interface IContinueWithPendingChangesQuestionerBuilder
    {
        IContinueWithPendingChangesQuestioner Get(string title, string explanation);
    }
}
