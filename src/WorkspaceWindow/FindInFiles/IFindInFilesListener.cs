/*
 * Reacts to the find button, to the closing of the results panel, and to the selection of one
 * search result.
 */
using PlasticGui.WorkspaceWindow.FindInFiles;

namespace PlasticAvalonia.WorkspaceWindow.FindInFiles
{
    interface IFindInFilesListener
    {
        void OnFindInFilesButton();
        void OnCloseResultsPanel();
        void OnSelectSearchResult(FindInFileResult findResult);
    }
}
