// Stand-in for the GUI library's question before switching with pending changes.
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
