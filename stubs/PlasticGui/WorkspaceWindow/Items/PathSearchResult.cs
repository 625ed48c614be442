// Stand-in for the GUI library's item search results: an item found by name, how its path reads
// in the results, and the explorer that goes to it.
namespace PlasticGui.WorkspaceWindow.Items
{
    public class PathSearchResult
    {
        public string Name { get; set; }
        public string FullPath { get; set; }
        public bool IsDirectory { get; set; }
    }

    public interface ISearchResultPathFormatter
    {
        string GetPath(PathSearchResult result);
    }

    public interface IItemsNavigator
    {
        bool NavigateTo(string fullPath);
    }
}
