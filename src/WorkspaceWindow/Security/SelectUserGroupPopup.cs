/*
 * Lets the user pick users from a server in a filterable popup list and reports each pick to a
 * listener. Members are loaded once in the background and turned by BuildRows into one flat row
 * list, where a string row is a section header and a SecurityMember row is a selectable item.
 * Typing in the FilterEntry calls ApplyFilter, which builds a second row list; RefreshList shows
 * whichever list is active, or a state text when there is nothing to show. Each item asks this
 * class whether it is selected and reports toggles and arrow-key moves back to it. OnPopupOpened
 * must be called each time the popup is shown, and Dispose releases the key handler and the
 * realized items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Security;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    /// <summary>
    /// FilterEntry reaches this class through IFilterableTable. Each list item reaches it through
    /// IItemActions, so the selection set and the row order are kept in this one place.
    /// </summary>
    class SelectUserGroupPopup : DockPanel, IFilterableTable, SelectUserGroupPopupItem.IItemActions
    {
        /// <summary>
        /// Told of every toggle made in the list, with the member given as an SEID.
        /// </summary>
        internal interface IListener
        {
            void OnUserToggled(SEID user, bool isSelected);
        }

        internal SelectUserGroupPopup(
            string server,
            IListener listener)
        {
            mServer = server;
            mListener = listener;
            // Selection is a set, so adding a member twice keeps one entry, and lookups depend on
            // SecurityMember equality.
            mSelectedMembers = new HashSet<SecurityMember>();
            mRows = new List<object>();

            BuildComponents(
                out mFilterEntry,
                out mList,
                out mScrollViewer,
                out mStateTextBlock,
                out mContentContainer);

            // Registered through the exceptions catcher and removed again in Dispose.
            mEventExceptionsCatcher.SetKeyDownEvent(this, Popup_KeyDown);
        }

        /// <summary>
        /// Members are fetched only when none are loaded and no load is running, so reopening
        /// reuses the rows. A failed load leaves both flags false, so the next open tries again.
        /// </summary>
        internal void OnPopupOpened(IEnumerable<SEID> reviewers)
        {
            mFilterEntry.SetFocus();

            if (!mbMembersLoaded && !mbMembersLoading)
                LoadMembers();

            SetSelectedReviewers(reviewers);
        }

        /// <summary>
        /// Replaces the whole selection rather than merging with it. Only realized containers are
        /// redrawn, because the virtualizing panel has not built the others.
        /// </summary>
        internal void SetSelectedReviewers(IEnumerable<SEID> reviewers)
        {
            mSelectedMembers.Clear();

            foreach (SEID reviewer in reviewers)
                mSelectedMembers.Add(new SecurityMember(reviewer.Data, reviewer.IsGroup));

            foreach (Control itemContainer in mList.GetRealizedContainers())
            {
                SelectUserGroupPopupItem listItem =
                    itemContainer.FindDescendantOfType<SelectUserGroupPopupItem>(includeSelf: true);

                listItem?.Redraw();
            }
        }

        /// <summary>
        /// Disposes only the items the virtualizing panel has realized, then detaches the key
        /// handler and the filter entry.
        /// </summary>
        internal void Dispose()
        {
            foreach (Control selectLabelControl in mList.GetRealizedContainers())
            {
                SelectUserGroupPopupItem selectLabelItem =
                    selectLabelControl.FindDescendantOfType<SelectUserGroupPopupItem>(includeSelf: true);

                selectLabelItem?.Dispose();
            }

            mEventExceptionsCatcher.UnsetKeyDownEvent(this, Popup_KeyDown);
            mFilterEntry.Dispose();
        }

        /// <summary>
        /// Keeps a header only if at least one member under it matches. For example, rows [Groups,
        /// dev, Users, alice, bob] with a filter matching only "alice" give [Users, alice]. The
        /// Groups header is dropped because no member after it matched before the next header
        /// replaced it.
        /// </summary>
        void IFilterableTable.ApplyFilter(Filter filter)
        {
            // Stored so that a load finishing later can apply the same filter to the new rows.
            mLastFilter = filter;

            if (filter.IsEmpty)
            {
                // Null means unfiltered; every reader falls back to mRows.
                mFilteredRows = null;
                RefreshList();
                return;
            }

            mFilteredRows = new List<object>();
            string pendingHeader = null;

            foreach (object row in mRows)
            {
                if (row is string header)
                {
                    pendingHeader = header;
                    continue;
                }

                SecurityMember member = (SecurityMember)row;
                if (!filter.MatchFull(member.Name))
                    continue;

                if (pendingHeader != null)
                {
                    mFilteredRows.Add(pendingHeader);
                    pendingHeader = null;
                }

                mFilteredRows.Add(member);
            }

            RefreshList();
        }

        /// <summary>
        /// Updates the local set first, so IsUserSelected already answers correctly when the
        /// listener reacts.
        /// </summary>
        void SelectUserGroupPopupItem.IItemActions.ToggleUser(
            SecurityMember user, bool isSelected)
        {
            if (isSelected)
                mSelectedMembers.Add(user);
            else
                mSelectedMembers.Remove(user);

            mListener.OnUserToggled(
                new SEID(user.Name, user.IsGroup), isSelected);
        }

        bool SelectUserGroupPopupItem.IItemActions.IsUserSelected(SecurityMember user)
        {
            return mSelectedMembers.Contains(user);
        }

        /// <summary>
        /// Walks from the item's row in the visible list, skipping header rows. With rows [Users,
        /// alice, bob], Down from alice focuses bob. Up from alice hits the header at index 0, then
        /// leaves the list, so focus moves back to the filter entry. Down from bob returns false.
        /// </summary>
        bool SelectUserGroupPopupItem.IItemActions.MoveFocus(
            SecurityMember user, NavigationDirection direction)
        {
            List<object> visibleRows = mFilteredRows ?? mRows;
            int currentIndex = visibleRows.IndexOf(user);
            // The member is not in the rows being shown, so focus stays where it is.
            if (currentIndex < 0)
                return false;

            int step = direction == NavigationDirection.Down ? 1 : -1;
            int i = currentIndex + step;

            while (i >= 0 && i < visibleRows.Count)
            {
                if (visibleRows[i] is not SecurityMember)
                {
                    i += step;
                    continue;
                }
                return FocusItemAtIndex(i);
            }

            if (direction == NavigationDirection.Up)
            {
                mFilterEntry.SetFocus();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Down pressed inside a text box, which here is the filter entry, moves focus to the first
        /// member row. The key is marked handled only if that item could be focused.
        /// </summary>
        void Popup_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Handled)
                return;

            if (e.Key != Key.Down)
                return;

            if (e.Source is not TextBox)
                return;

            List<object> visibleRows = mFilteredRows ?? mRows;

            for (int i = 0; i < visibleRows.Count; i++)
            {
                if (visibleRows[i] is not SecurityMember)
                    continue;

                if (FocusItemAtIndex(i))
                    e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Scrolls first so the virtualizing panel creates the container; if no container or item
        /// is found, the result is false.
        /// </summary>
        bool FocusItemAtIndex(int index)
        {
            mList.ScrollIntoView(index);
            Control container = mList.ContainerFromIndex(index);
            SelectUserGroupPopupItem listItem = container?.FindDescendantOfType<SelectUserGroupPopupItem>(
                    includeSelf: true);
            if (listItem == null)
                return false;

            listItem.SetFocus();
            return true;
        }

        /// <summary>
        /// Runs the fetch on the waiter's thread. The second delegate checks waiter.Exception
        /// before it uses the members.
        /// </summary>
        void LoadMembers()
        {
            mbMembersLoading = true;
            ShowLoadingState();

            SecurityMember[] members = Array.Empty<SecurityMember>();
            IThreadWaiter waiter = ThreadWaiter.GetWaiter(10);

            waiter.Execute(
                () =>
                {
                    members = SelectUserGroupDialogOperations.GetSecurityMembers(
                        mServer, EnumSecurityMembers.Users, string.Empty, false);
                },
                () =>
                {
                    mbMembersLoading = false;

                    // On failure the error message replaces the list, and mRows keeps its previous
                    // content.
                    if (waiter.Exception != null)
                    {
                        ShowErrorState(waiter.Exception.Message);
                        return;
                    }

                    mbMembersLoaded = true;
                    mRows = BuildRows(members);

                    // ApplyFilter rebuilds the filtered rows and refreshes by itself, so returning
                    // here avoids a second refresh.
                    if (mLastFilter != null)
                    {
                        ((IFilterableTable)this).ApplyFilter(mLastFilter);
                        return;
                    }

                    RefreshList();
                });
        }

        /// <summary>
        /// Groups come before users, and each part is sorted by name, ignoring case, in the current
        /// culture. Members [bob, Admins, alice] give [Groups header, Admins, Users header, alice,
        /// bob]. An empty part gets no header.
        /// </summary>
        static List<object> BuildRows(IEnumerable<SecurityMember> members)
        {
            List<SecurityMember> groups = new List<SecurityMember>();
            List<SecurityMember> users = new List<SecurityMember>();

            foreach (SecurityMember member in members)
            {
                if (member.IsGroup)
                    groups.Add(member);
                else
                    users.Add(member);
            }

            groups.Sort(SecurityMemberByNameComparer);
            users.Sort(SecurityMemberByNameComparer);

            List<object> rows = new List<object>();

            if (groups.Count > 0)
            {
                rows.Add(PlasticLocalization.GetString(
                    PlasticLocalization.Name.SMTreeGroupsLabel));

                foreach (SecurityMember member in groups)
                    rows.Add(member);
            }

            if (users.Count > 0)
            {
                rows.Add(PlasticLocalization.GetString(
                    PlasticLocalization.Name.SMTreeUsersLabel));
                foreach (SecurityMember user in users)
                    rows.Add(user);
            }

            return rows;
        }

        /// <summary>
        /// When no rows are left, only the state text changes, and the old ItemsSource stays
        /// attached.
        /// </summary>
        void RefreshList()
        {
            List<object> visibleRows = mFilteredRows ?? mRows;

            if (visibleRows.Count == 0)
            {
                ShowEmptyState();
                return;
            }

            // The offset is saved before the source is reset and restored after it, so rebuilding
            // the list does not jump it back to the top. Setting ItemsSource to null first makes
            // the control rebuild its items even when the same list instance is assigned again.
            Vector savedOffset = mScrollViewer.Offset;
            mList.ItemsSource = null;
            mList.ItemsSource = visibleRows;
            ShowList();
            mScrollViewer.Offset = savedOffset;
        }

        void ShowLoadingState()
        {
            mStateTextBlock.Text = PlasticLocalization.GetString(
                    PlasticLocalization.Name.SMLoadingData);

            SwitchContent(mStateTextBlock);
        }

        void ShowEmptyState()
        {
            mStateTextBlock.Text = PlasticLocalization.GetString(
                    PlasticLocalization.Name.NoResults);
            SwitchContent(mStateTextBlock);
        }

        void ShowErrorState(string message)
        {
            mStateTextBlock.Text = message;
            SwitchContent(mStateTextBlock);
        }

        void ShowList()
        {
            SwitchContent(mScrollViewer);
        }

        /// <summary>
        /// Setting the same child again is skipped.
        /// </summary>
        void SwitchContent(Control newContent)
        {
            if (ReferenceEquals(mContentContainer.Child, newContent))
                return;

            mContentContainer.Child = newContent;
        }

        /// <summary>
        /// The content border holds either the state text or the scroll viewer, never both; it
        /// starts with the state text. Two data templates choose the control by row type: string
        /// rows become headers and SecurityMember rows become items.
        /// </summary>
        void BuildComponents(
            out FilterEntry filterEntry,
            out ItemsControl list,
            out ScrollViewer scrollViewer,
            out TextBlock stateTextBlock,
            out Border contentContainer)
        {
            Width = 320;

            filterEntry = new FilterEntry(this, this);
            filterEntry.EnableDynamicWidth();
            filterEntry.Watermark = PlasticLocalization.GetString(
                PlasticLocalization.Name.NameFilter);
            filterEntry.Margin = new Thickness(5);

            list = new ItemsControl
            {
                ItemsPanel = new FuncTemplate<Panel>(() => new VirtualizingStackPanel())
            };

            list.DataTemplates.Add(new FuncDataTemplate<string>(
                (header, _) => BuildHeaderControl(header), true));
            list.DataTemplates.Add(new FuncDataTemplate<SecurityMember>(
                BuildUserControl, true));

            scrollViewer = new ScrollViewer
            {
                MaxHeight = 320,
                Content = list
            };

            stateTextBlock = TextBlocks.CreateTextBlock(string.Empty);
            stateTextBlock.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.SecondaryText);
            stateTextBlock.TextAlignment = TextAlignment.Center;
            stateTextBlock.TextWrapping = TextWrapping.Wrap;
            stateTextBlock.Margin = new Thickness(20);
            stateTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            stateTextBlock.VerticalAlignment = VerticalAlignment.Center;

            contentContainer = new Border
            {
                Child = stateTextBlock
            };

            this.AddChildren(filterEntry, null, contentContainer);
        }

        static Control BuildHeaderControl(string text)
        {
            TextBlock label = TextBlocks.CreateTextBlock(text);
            label.FontWeight = FontWeight.Bold;
            label.VerticalAlignment = VerticalAlignment.Center;

            Border border = new Border();
            border.Padding = AppUiFramework.ControlBuilder.Margin.DefaultHorizontal * 2;
            border.MinHeight = 28;
            border.Child = label;
            return border;
        }

        static int SecurityMemberByNameComparer(SecurityMember left, SecurityMember right)
        {
            return string.Compare(left.Name, right.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Each item gets the filter text getter and this class as its action handler.
        /// </summary>
        Control BuildUserControl(
          Codice.CM.Common.SecurityMember user,
          Avalonia.Controls.INameScope nameScope)
=> new SelectUserGroupPopupItem(user, new Func<string>(mFilterEntry.GetText), this);

        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher = new AppUiFramework.Exceptions.EventExceptionsCatcher();

        bool mbMembersLoaded;
        bool mbMembersLoading;
        /// <summary>
        /// Mixed list: string headers and SecurityMember rows, in display order.
        /// </summary>
        List<object> mRows;
        /// <summary>
        /// Null when no filter is active.
        /// </summary>
        List<object> mFilteredRows;
        Filter mLastFilter;

        readonly FilterEntry mFilterEntry;
        readonly ItemsControl mList;
        readonly ScrollViewer mScrollViewer;
        readonly TextBlock mStateTextBlock;
        readonly Border mContentContainer;
        readonly string mServer;
        readonly IListener mListener;
        readonly HashSet<SecurityMember> mSelectedMembers;
    }
}
