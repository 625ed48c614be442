/*
 * Finds Branch Explorer shapes whose text matches a search pattern and lets the caller step
 * through them. Shapes are fetched from the supplied delegate at search time, narrowed by an
 * optional br:, cs: or lb: prefix, and matched through SearchMatch using the current display
 * options. The matches are sorted with VirtualShapeComparer and stored in the nested
 * SearchResults, which also flags each shape and tracks the current one. Moving to a result asks
 * the IBrExNavigate callback to bring that shape into view with animation.
 * SetWorkspaceUIConfiguration must be called before a non-empty search, because matching reads its
 * display options.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

using PlasticGui.WorkspaceWindow.Configuration;


namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Search
{
    internal class BranchExplorerSearch
    {
        internal interface IBrExNavigate
        {
            void NavigateToShape(IVirtualShape shape, bool animate);
        }

        /// <summary>
        /// One-based position for display, so internal index 2 shows as 3; 0 when there are no
        /// results.
        /// </summary>
        internal int CurrentSearchIndex { get { return mSearchResults.HasSearchResults() ? mSearchResults.CurrentIndex + 1 : 0; } }
        internal int TotalSearchResults { get { return mSearchResults.GetSearchResults().Count; } }

        internal BranchExplorerSearch(
            IBrExNavigate brExNavigate,
            Func<IEnumerable> getVirtualShapes)
        {
            mBrExNavigate = brExNavigate;
            mGetVirtualShapes = getVirtualShapes;
        }

        /// <summary>
        /// Searches only when the pattern differs from the last one searched.
        /// </summary>
        internal bool FindItemsIfChanged(string searchPattern)
        {
            if (searchPattern == mLastPattern)
                return false;

            mLastPattern = searchPattern;
            FindItems(searchPattern);
            return true;
        }

        /// <summary>
        /// Searches the last pattern again over the shapes drawn now, keeping the current result
        /// when it is still found.
        /// </summary>
        internal void RefreshCurrentSearch()
        {
            // The current result is read before FindItems clears the list, so it can be found
            // again among the new shapes with VirtualShapeKey.IsSameShape even if they are
            // different objects.
            VirtualShape current = GetCurrentSearchResult();

            FindItems(mLastPattern);

            List<VirtualShape> results = GetSearchResults();
            VirtualShape newCurrent = results.Find(shape => VirtualShapeKey.IsSameShape(shape, current));

            // If the previous current shape is not found again, the index stays at 0 as the clear
            // left it, and no shape is flagged current.
            if (newCurrent == null)
                return;

            // A copy is passed because results is the stored list itself, and UpdateSearchResults
            // clears the stored list before adding the new entries.
            UpdateSearchResults(new List<VirtualShape>(results), newCurrent);
            newCurrent.IsCurrentSearchResult = true;
        }

        internal void SetWorkspaceUIConfiguration(
            WorkspaceUIConfiguration workspaceUIConfiguration)
        {
            mConfig = workspaceUIConfiguration;
        }

        internal List<VirtualShape> GetSearchResults()
        {
            return mSearchResults.GetSearchResults();
        }

        internal VirtualShape GetCurrentSearchResult()
        {
            return mSearchResults.GetCurrentSearchResult();
        }

        /// <summary>
        /// Previous results are always cleared first, so a null or empty pattern leaves no results.
        /// </summary>
        internal void FindItems(string searchPattern)
        {
            ClearSearchResults();

            if (string.IsNullOrEmpty(searchPattern))
                return;

            SearchItems(searchPattern);
        }

        internal void UpdateSearchResults(
            List<VirtualShape> newSearchResults,
            VirtualShape newSearchResult)
        {
            mSearchResults.UpdateSearchResults(newSearchResults, newSearchResult);
        }

        /// <summary>
        /// Each Focus method does nothing when there are no results; otherwise it moves the index
        /// and then navigates to the shape that is now current.
        /// </summary>
        internal void FocusFirstSearchResult()
        {
            if (!mSearchResults.HasSearchResults())
                return;

            mSearchResults.GoToFirstSearchResult();

            mBrExNavigate.NavigateToShape(
                mSearchResults.GetCurrentSearchResult(),
                true);
        }

        internal void FocusNextSearchResult()
        {
            if (!mSearchResults.HasSearchResults())
                return;

            mSearchResults.GoToNextSearchResult();

            mBrExNavigate.NavigateToShape(
                mSearchResults.GetCurrentSearchResult(),
                true);
        }

        internal void FocusPreviousSearchResult()
        {
            if (!mSearchResults.HasSearchResults())
                return;

            mSearchResults.GoToPreviousSearchResult();

            mBrExNavigate.NavigateToShape(
                mSearchResults.GetCurrentSearchResult(),
                true);
        }

        internal void ClearSearchResults()
        {
            // The shapes are copied before the list is cleared so they can still be redrawn
            // without their highlight afterwards.
            List<VirtualShape> oldShapes = new List<VirtualShape>(
                mSearchResults.GetSearchResults());

            mSearchResults.ClearSearchResults();

            InvalidateVisualShapes(oldShapes);
        }

        /// <summary>
        /// A prefix limits the search to one shape type and is removed before matching, so "cs:12"
        /// looks for "12" among changesets only. Without a prefix, branches, changesets and labels
        /// are all searched. The delegate's result is cast to List&lt;IVirtualChild&gt;, so it must
        /// return that type.
        /// </summary>
        void SearchItems(string searchPattern)
        {
            if (HasBranchPrefix(searchPattern))
            {
                SearchObjects(
                    RemovePrefix(searchPattern),
                    FindVirtualShape.GetShapesOfType(
                        (List<IVirtualChild>)mGetVirtualShapes(), ShapeType.Branch));
                return;
            }

            if (HasChangesetPrefix(searchPattern))
            {
                SearchObjects(
                    RemovePrefix(searchPattern),
                    FindVirtualShape.GetShapesOfType(
                        (List<IVirtualChild>)mGetVirtualShapes(), ShapeType.Changeset));
                return;
            }

            if (HasLabelPrefix(searchPattern))
            {
                SearchObjects(
                    RemovePrefix(searchPattern),
                    FindVirtualShape.GetShapesOfType(
                        (List<IVirtualChild>)mGetVirtualShapes(), ShapeType.Label));
                return;
            }

            HashSet<ShapeType> searchableShapeTypes = new HashSet<ShapeType>();

            searchableShapeTypes.Add(ShapeType.Branch);
            searchableShapeTypes.Add(ShapeType.Changeset);
            searchableShapeTypes.Add(ShapeType.Label);

            SearchObjects(
                searchPattern,
                FindVirtualShape.GetShapesOfTypes(
                    (List<IVirtualChild>)mGetVirtualShapes(), searchableShapeTypes));
        }

        /// <summary>
        /// An exact match is kept apart and inserted at the front after sorting, so it becomes the
        /// first result. If several shapes match exactly, only the last one visited is kept; the
        /// other matches follow in comparer order.
        /// </summary>
        void SearchObjects(string pattern, List<VirtualShape> shapes)
        {
            VirtualShape exactMatch = null;
            List<VirtualShape> searchResults = new List<VirtualShape>();

            foreach (VirtualShape shape in shapes)
            {
                bool bIsExact;

                if (SearchMatch.Matches(pattern,
                        (Codice.Client.BaseCommands.BranchExplorer.CaptionedObjectDrawInfo)shape.DrawInfo,
                        mConfig.DisplayOptions, out bIsExact))
                {
                    if (bIsExact)
                    {
                        exactMatch = shape;
                        continue;
                    }

                    searchResults.Add(shape);
                }
            }

            searchResults.Sort(new VirtualShapeComparer());

            if (exactMatch != null)
                searchResults.Insert(0, exactMatch);

            // SetSearchResults appends to the stored list, so this relies on FindItems having
            // cleared it first.
            mSearchResults.SetSearchResults(searchResults);

            InvalidateVisualShapes(searchResults);
        }

        static void InvalidateVisualShapes(List<VirtualShape> virtualShapes)
        {
            foreach (VirtualShape virtualShape in virtualShapes)
            {
                if (virtualShape.Visual != null)
                    virtualShape.Visual.InvalidateVisual();
            }
        }

        /// <summary>
        /// Removes the three-character prefix. A bare prefix such as "br:" becomes an empty string,
        /// which matches every shape of that type because IndexOf finds an empty string at index 0.
        /// </summary>
        static string RemovePrefix(string pattern)
        {
            if (string.IsNullOrEmpty(pattern) || pattern.Length <= 3)
                return string.Empty;

            return pattern.Substring(3);
        }

        /// <summary>
        /// Prefixes are compared case-sensitively, so "BR:" is searched as plain text across all
        /// three types.
        /// </summary>
        static bool HasBranchPrefix(string pattern)
        {
            return pattern.StartsWith("br:");
        }

        static bool HasChangesetPrefix(string pattern)
        {
            return pattern.StartsWith("cs:");
        }

        static bool HasLabelPrefix(string pattern)
        {
            return pattern.StartsWith("lb:");
        }

        /// <summary>
        /// Holds the ordered result list and the index of the current result, and keeps each
        /// shape's IsSearchResult and IsCurrentSearchResult flags in step with them.
        /// </summary>
        internal class SearchResults
        {
            internal int CurrentIndex { get { return mCurrentSearchResultIndex; } }

            internal bool HasSearchResults()
            {
                return mSearchResults.Count > 0;
            }

            internal List<VirtualShape> GetSearchResults()
            {
                return mSearchResults;
            }

            internal VirtualShape GetCurrentSearchResult()
            {
                if (!HasSearchResults())
                    return null;

                return mSearchResults[mCurrentSearchResultIndex];
            }

            internal void ClearSearchResults()
            {
                foreach (VirtualShape shape in mSearchResults)
                {
                    shape.IsSearchResult = false;
                    shape.IsCurrentSearchResult = false;
                }

                mCurrentSearchResultIndex = 0;
                mSearchResults.Clear();
            }

            internal void SetSearchResults(List<VirtualShape> searchResults)
            {
                foreach (VirtualShape virtualShape in searchResults)
                {
                    virtualShape.IsSearchResult = true;
                }

                mSearchResults.AddRange(searchResults);
            }

            /// <summary>
            /// Replaces the list and points the index at newSearchResult; when newSearchResult is
            /// null, or the new list is empty, the index stays at 0.
            /// </summary>
            internal void UpdateSearchResults(
                List<VirtualShape> newSearchResults, VirtualShape newSearchResult)
            {
                mCurrentSearchResultIndex = 0;

                mSearchResults.Clear();

                if (newSearchResults.Count == 0)
                    return;

                mSearchResults.AddRange(newSearchResults);

                if (newSearchResult == null)
                    return;

                mCurrentSearchResultIndex = newSearchResults.IndexOf(newSearchResult);
            }

            internal void GoToFirstSearchResult()
            {
                mCurrentSearchResultIndex = 0;
                mSearchResults[mCurrentSearchResultIndex].IsCurrentSearchResult = true;
            }

            /// <summary>
            /// The old current shape is unflagged before the move, so one shape at a time carries
            /// the current flag. The index wraps around: with 3 results, index 2 goes to (2 + 1) %
            /// 3 = 0.
            /// </summary>
            internal void GoToNextSearchResult()
            {
                mSearchResults[mCurrentSearchResultIndex].IsCurrentSearchResult = false;
                mCurrentSearchResultIndex = Mod(
                    mCurrentSearchResultIndex + 1, mSearchResults.Count);

                mSearchResults[mCurrentSearchResultIndex].IsCurrentSearchResult = true;
            }

            internal void GoToPreviousSearchResult()
            {
                // Adding Count before subtracting 1 keeps the value non-negative: with 3 results,
                // index 0 goes to (0 + 3 - 1) % 3 = 2.
                mSearchResults[mCurrentSearchResultIndex].IsCurrentSearchResult = false;
                mCurrentSearchResultIndex = Mod(
                    mCurrentSearchResultIndex + mSearchResults.Count - 1, mSearchResults.Count);

                mSearchResults[mCurrentSearchResultIndex].IsCurrentSearchResult = true;
            }

            static int Mod(int a, int n)
            {
                return a % n;
            }

            List<VirtualShape> mSearchResults = new List<VirtualShape>();
            int mCurrentSearchResultIndex;
        }

        /// <summary>
        /// Read by SearchObjects for its display options; null until SetWorkspaceUIConfiguration is
        /// called.
        /// </summary>
        PlasticGui.WorkspaceWindow.Configuration.WorkspaceUIConfiguration mConfig;

        /// <summary>
        /// Set only by FindItemsIfChanged; direct FindItems calls do not update it, and
        /// RefreshCurrentSearch searches this value again.
        /// </summary>
        string mLastPattern;

        readonly Func<IEnumerable> mGetVirtualShapes;
        readonly IBrExNavigate mBrExNavigate;
        readonly SearchResults mSearchResults = new SearchResults();
    }
}
