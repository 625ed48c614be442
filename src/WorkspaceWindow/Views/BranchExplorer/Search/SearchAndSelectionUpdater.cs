/*
 * Carries search and selection over to a freshly filled canvas. The new virtual shapes are
 * indexed, and each old search result, the current result and each selected shape is looked up
 * there. The matches get their flags set and are handed back to the search and the selection; old
 * shapes with no match are dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Search
{
    /// <summary>
    /// After the canvas is filled again, carries the search results and the selection over to the
    /// new shapes of the same objects; objects no longer drawn drop out.
    /// </summary>
    internal static class SearchAndSelectionUpdater
    {
        internal static void Update(
            BranchExplorerSearch search,
            BranchExplorerSelection selection,
            Func<IEnumerable> getVirtualShapes)
        {
            // Only VirtualShape items whose key list is not null go into the index, so any other
            // item can never be matched.
            IndexedVirtualShapes newShapes = new IndexedVirtualShapes(
                getVirtualShapes().OfType<VirtualShape>().Where(s => VirtualShapeKey.GetKeys(s) != null));

            List<VirtualShape> searchResults = GetNewShapes(newShapes, search.GetSearchResults());
            // The current result is looked up on its own; with no match it is null and no shape is
            // marked current.
            VirtualShape currentResult = newShapes.GetShape(search.GetCurrentSearchResult());

            foreach (VirtualShape shape in searchResults)
                shape.IsSearchResult = true;

            if (currentResult != null)
                currentResult.IsCurrentSearchResult = true;

            // The flags are set on the new shapes before the lists are handed back.
            search.UpdateSearchResults(searchResults, currentResult);

            List<VirtualShape> selectedShapes = GetNewShapes(newShapes, selection.GetSelectedShapes());

            foreach (VirtualShape shape in selectedShapes)
                shape.IsSelected = true;

            selection.UpdateSelectedShapes(selectedShapes);
        }

        static List<VirtualShape> GetNewShapes(
            IndexedVirtualShapes newShapes, List<VirtualShape> oldShapes)
        {
            List<VirtualShape> result = new List<VirtualShape>();

            foreach (VirtualShape oldShape in oldShapes)
            {
                VirtualShape newShape = newShapes.GetShape(oldShape);

                // Two old shapes that map to the same new shape give one entry, so the result has
                // no duplicates.
                if (newShape != null && !result.Contains(newShape))
                    result.Add(newShape);
            }

            return result;
        }
    }
}
