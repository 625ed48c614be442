// Stand-in for the GUI library's "show in branch explorer": selects an object's shape, widening
// the date filter and refreshing first when the object is older than the filter lets through.
using System;
using System.Linq;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;
using PlasticGui.WorkspaceWindow.Configuration;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public class ShowObjectInBranchExplorer
    {
        public interface IView
        {
            RepositorySpec RepSpec { get; }
            WorkspaceUIConfiguration Config { get; }
            BrExLayout ExplorerLayout { get; }
            bool IsRefreshing { get; }
            bool CanWidenDateFilter { get; }
            void SelectObject(ObjectDrawInfo drawInfo);
            void SaveConfiguration();
            void LoadFiltersConfiguration();
            void Refresh();
            void ShowObjectNotVisibleWarning();
            void Post(Action action);
        }

        public ShowObjectInBranchExplorer(IView view)
        {
            mView = view;
        }

        public void Show(RepObjectInfo repObject)
        {
            mPendingObject = repObject;

            // While the view refreshes, the object is shown once the new layout is drawn.
            if (mView.IsRefreshing || mView.ExplorerLayout == null)
                return;

            ShowPending();
        }

        /// <summary>
        /// Shows the object asked for, if any; true when there was one.
        /// </summary>
        public bool ShowPending()
        {
            RepObjectInfo repObject = mPendingObject;

            if (repObject == null)
                return false;

            mPendingObject = null;

            ObjectDrawInfo drawInfo = Find(mView.ExplorerLayout, repObject);

            if (drawInfo != null)
            {
                mbDateFilterWidened = false;
                mView.Post(() => mView.SelectObject(drawInfo));
                return true;
            }

            if (!mbDateFilterWidened && mView.CanWidenDateFilter &&
                WidenDateFilter(mView.Config.DisplayOptions, GetDate(repObject)))
            {
                mbDateFilterWidened = true;
                mPendingObject = repObject;
                mView.SaveConfiguration();
                mView.LoadFiltersConfiguration();
                mView.Refresh();
                return true;
            }

            mbDateFilterWidened = false;
            mView.ShowObjectNotVisibleWarning();
            return true;
        }

        public void CancelPendingShow()
        {
            mPendingObject = null;
            mbDateFilterWidened = false;
        }

        static ObjectDrawInfo Find(BrExLayout layout, RepObjectInfo repObject)
        {
            if (layout == null)
                return null;

            if (repObject is ChangesetInfo)
                return layout.ChangesetDraws.FirstOrDefault(c => c.Guid == repObject.GUID);

            if (repObject is BranchInfo)
                return layout.BranchDraws.FirstOrDefault(b => b.Guid == repObject.GUID);

            if (repObject is MarkerInfo)
                return layout.LabelDraws.FirstOrDefault(l => l.Labels.Any(label => label.Id == repObject.Id));

            return null;
        }

        // The date the object needs the filter to let through: a branch's or label's changeset is
        // not known here, so their own creation date is used.
        static DateTime GetDate(RepObjectInfo repObject)
        {
            if (repObject is ChangesetInfo || repObject is BranchInfo || repObject is MarkerInfo)
                return repObject.LocalTimeStamp;

            return DateTime.Now;
        }

        // Picks the narrowest date filter that lets the date through; false if it already does.
        static bool WidenDateFilter(DisplayOptions options, DateTime date)
        {
            DateTime? since = options.DateFilter == null ? null : options.DateFilter.GetSinceDate();

            if (!since.HasValue || date >= since.Value)
                return false;

            foreach (SinceTimeType type in Enum.GetValues(typeof(SinceTimeType)).Cast<SinceTimeType>()
                         .Where(t => t != SinceTimeType.NoFilter).Concat(new[] { SinceTimeType.NoFilter }))
            {
                DateFilter filter = new DateFilter { SinceTimeType = type };
                DateTime? filterSince = filter.GetSinceDate();

                if (filterSince.HasValue && date < filterSince.Value)
                    continue;

                options.DateFilter = filter;
                return true;
            }

            return false;
        }

        RepObjectInfo mPendingObject;
        bool mbDateFilterWidened;

        readonly IView mView;
    }
}
