/*
 * Adds file filter patterns chosen by filter type, filter action and operation type.
 */
using Codice.Client.BaseCommands;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    interface IFilesFilterPatternsMenuOperations
    {
        void AddFilesFilterPatterns(
            FilterTypes type,
            FilterActions action,
            FilterOperationType operation);
    }
}
