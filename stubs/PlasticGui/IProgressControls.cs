// Stands in for the GUI library's progress reporting interface that views and dialogs implement.
namespace PlasticGui
{
    public interface IProgressControls
    {
        void ShowProgress(string message);
        void HideProgress();
        void ShowError(string message);
        void ShowWarning(string message);
    }
}
