// Stand-in for the GUI library's small callbacks through which the query views hand over their
// query text, filter text, text filter and repository.
using Codice.CM.Common;

namespace PlasticGui
{
    public interface IGetFilter
    {
        Filter Get();
        void Clear();
    }

    public interface IGetRepositorySpec
    {
        RepositorySpec Get();
    }
}

namespace PlasticGui.WorkspaceWindow.QueryViews
{
    public interface IGetQueryText
    {
        string Get();
    }

    public interface IGetFilterText
    {
        string Get();
        void Clear();
    }

    public interface IGetWorkingObject
    {
        object Get();
    }
}
