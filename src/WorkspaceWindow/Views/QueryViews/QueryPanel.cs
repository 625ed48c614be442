/*
 * Holds the query text of one query view and the queries run before it. The box shows the current
 * query, or the starting query as a watermark when empty. Enter or a pick from the history asks
 * the view to refresh; UpdateQuery then turns the box text into the query and records it under the
 * current history key. History is read from a per-workspace store and keyed by the view type's
 * name unless ReloadQueryHistory is given another key.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Input;

using Codice.CM.Common;

using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.QueryViews;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews
{
    /// <summary>
    /// The "Advanced" query box of a query view: the find query the view runs, typed by the user
    /// (Enter runs it) or picked from the queries run before. Hidden until asked for.
    /// </summary>
    internal class QueryPanel : DockPanel, IDisposable
    {
        internal string QueryValue { get { return mQuery; } }
        internal TextBox QueryEntry { get { return mQueryEntry; } }
        internal ComboBox HistoryComboBox { get { return mHistoryComboBox; } }

        internal QueryPanel(
            WorkspaceInfo wkInfo,
            IRefreshableView refreshableView,
            ViewType viewType,
            string beginningQuery)
        {
            mWkInfo = wkInfo;
            mRefreshableView = refreshableView;
            mViewType = viewType;
            mBeginningQuery = beginningQuery;
            mHistoryKey = viewType.ToString();

            BuildComponents();

            IsVisible = false;
        }

        internal void UpdateBeginningQuery(string beginningQuery)
        {
            mBeginningQuery = beginningQuery;
        }

        internal void LoadDefaultQuery()
        {
            // A null stored default falls back to the starting query, as LoadQuery itself does for
            // a null argument.
            LoadQuery(ViewQueryStorer.Get(mWkInfo).GetDefaultQuery(mViewType) ?? mBeginningQuery);
        }

        internal void LoadQuery(string query)
        {
            // no query stored for the view yet: its own
            mQuery = query ?? mBeginningQuery;
            mQueryEntry.Text = mQuery;
        }

        /// <summary>
        /// Takes the typed text as the query to run, and keeps it in the history.
        /// </summary>
        internal void UpdateQuery()
        {
            // Blank or whitespace-only text restores the last query, or the starting one, to the
            // box instead of running an empty query; surrounding spaces of real text are dropped.
            string typed = mQueryEntry.Text == null ? string.Empty : mQueryEntry.Text.Trim();

            if (typed.Length == 0)
            {
                LoadQuery(mQuery ?? mBeginningQuery);
                return;
            }

            mQuery = typed;

            // Written under mHistoryKey, which a call of ReloadQueryHistory with another key may
            // have moved away from the view type's name.
            ViewQueryStorer.Get(mWkInfo).AddToHistory(mHistoryKey, mQuery);
            ReloadQueryHistory(mHistoryKey);
        }

        internal void ReloadQueryHistory()
        {
            ReloadQueryHistory(mViewType.ToString());
        }

        internal void ReloadQueryHistory(string historyKey)
        {
            mHistoryKey = historyKey;

            List<string> history = ViewQueryStorer.Get(mWkInfo).GetHistory(historyKey);

            // The flag keeps the selection changes caused by swapping the items and clearing the
            // selection from being taken as a user pick that refreshes the view. Clearing the
            // selection also lets the same entry be picked again.
            mbIsLoadingHistory = true;
            mHistoryComboBox.ItemsSource = history;
            mHistoryComboBox.SelectedIndex = -1;
            mbIsLoadingHistory = false;
        }

        internal void ChangeVisibility()
        {
            IsVisible = !IsVisible;
        }

        internal void Show()
        {
            IsVisible = true;
        }

        public void Dispose()
        {
            // Unhooks both handlers set in BuildComponents.
            mEventExceptionsCatcher.UnsetKeyDownEvent(mQueryEntry, QueryEntry_KeyDown);
            mHistoryComboBox.SelectionChanged -= HistoryComboBox_SelectionChanged;
        }

        void QueryEntry_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;

            // Marked handled so the text box does no more with Enter; the typed text becomes the
            // query only when UpdateQuery reads it.
            e.Handled = true;
            mRefreshableView.Refresh();
        }

        void HistoryComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mbIsLoadingHistory || mHistoryComboBox.SelectedItem == null)
                return;

            // The picked query replaces the typed text before the refresh, so a following
            // UpdateQuery takes it as the new query.
            mQueryEntry.Text = (string)mHistoryComboBox.SelectedItem;
            mRefreshableView.Refresh();
        }

        void BuildComponents()
        {
            mQueryEntry = new TextBox();
            mQueryEntry.Watermark = mBeginningQuery;
            mEventExceptionsCatcher.SetKeyDownEvent(mQueryEntry, QueryEntry_KeyDown);

            mHistoryComboBox = new ComboBox();
            mHistoryComboBox.Width = HISTORY_WIDTH;
            mHistoryComboBox.SelectionChanged += HistoryComboBox_SelectionChanged;

            // Docked right and added first, so the text box, added last, fills the rest of the
            // panel.
            SetDock(mHistoryComboBox, Avalonia.Controls.Dock.Right);

            Children.Add(mHistoryComboBox);
            Children.Add(mQueryEntry);
        }

        TextBox mQueryEntry;
        ComboBox mHistoryComboBox;
        string mQuery;
        string mBeginningQuery;
        string mHistoryKey;
        bool mbIsLoadingHistory;

        readonly WorkspaceInfo mWkInfo;
        readonly IRefreshableView mRefreshableView;
        readonly ViewType mViewType;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const double HISTORY_WIDTH = 24;
    }
}
