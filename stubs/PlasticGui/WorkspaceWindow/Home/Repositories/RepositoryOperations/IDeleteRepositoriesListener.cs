// Stands in for the GUI library's listener told which repositories the home view deleted.
using System.Collections.Generic;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.Home.Repositories.RepositoryOperations
{
    public interface IDeleteRepositoriesListener
    {
        void OnDeleteRepositories(IList<RepositoryInfo> repInfos);
    }
}
