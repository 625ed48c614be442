/*
 * Callback for a click on the save-and-exit button of a panel.
 */
namespace XMergeAvalonia
{
    internal interface ISavePanelListener
    {
        void OnSaveAndExitButtonClicked();
    }
}
