/*
 * Called before a selection changes; setting the out flag cancel to true asks to stop the change.
 */
namespace PlasticAvalonia.WorkspaceWindow.Views
{
    interface IBeforeSelectionChangeListener
    {
        void OnBeforeSelectionChange(out bool cancel);
    }
}
