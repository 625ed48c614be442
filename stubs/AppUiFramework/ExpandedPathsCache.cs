// Stands in for the UI framework's memory of the expanded rows of a tree, by their relative paths.
using System.Collections.Generic;
using System.Linq;

namespace AppUiFramework
{
    public class ExpandedPathsCache
    {
        public List<string> GetExpandedPaths()
        {
            return mExpandedPaths.ToList();
        }

        public void AddExpandedPath(string relativePath)
        {
            mExpandedPaths.Add(relativePath);
        }

        public void RemoveExpandedPath(string relativePath)
        {
            mExpandedPaths.Remove(relativePath);
        }

        readonly HashSet<string> mExpandedPaths = new HashSet<string>();
    }
}
