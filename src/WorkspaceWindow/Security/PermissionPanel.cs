/*
 * Builds one member's entry as a header button, showing avatar and name, above a hidden grid. The
 * grid has one line per permission name, with an allowed and a denied check box. The check boxes
 * start from the given allowed and denied collections and are kept in two dictionaries keyed by
 * permission name, which GetAllowed and GetDenied read back. Clicking the header asks the owner to
 * collapse every panel and then expands this one if it was closed, so each click toggles it. Arrow
 * keys on the header are handed to the owner, which moves focus between panels. Dispose detaches
 * both header handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using Codice.CM.Common;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    /// <summary>
    /// The permissions of one user or group: a header that expands to an allowed and a denied
    /// check box per permission. Up and Down on the header move to the neighbouring panels.
    /// </summary>
    internal class PermissionPanel : StackPanel
    {
        internal SecurityMember Member { get { return mMember; } }
        /// <summary>
        /// The expanded state is simply whether the check box grid is visible. No separate flag is
        /// kept.
        /// </summary>
        internal bool IsExpanded { get { return mContent.IsVisible; } }

        internal PermissionPanel(
            IPermissionsPanel permissionsPanel,
            SecurityMember member,
            IEnumerable<string> permissions,
            ICollection<string> allowed,
            ICollection<string> denied)
        {
            mPermissionsPanel = permissionsPanel;
            mMember = member;

            BuildComponents(permissions, allowed, denied);
        }

        internal List<string> GetAllowed()
        {
            // Only boxes whose IsChecked is exactly true are counted. Allowed and denied are read
            // independently, so a permission ticked in both columns appears in both lists.
            return mAllowed.Where(p => p.Value.IsChecked == true).Select(p => p.Key).ToList();
        }

        internal List<string> GetDenied()
        {
            return mDenied.Where(p => p.Value.IsChecked == true).Select(p => p.Key).ToList();
        }

        internal void Expand()
        {
            mContent.IsVisible = true;
        }

        internal void Collapse()
        {
            mContent.IsVisible = false;
        }

        internal void SetFocus()
        {
            mHeader.Focus();
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mHeader, Header_Click);
            mEventExceptionsCatcher.UnsetKeyDownEvent(mHeader, Header_KeyDown);
        }

        void Header_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            // The state is read before CollapseAllPanels, because that call also collapses this
            // panel. Clicking an open panel leaves it closed, and clicking a closed one opens it
            // after the others close.
            bool bWasExpanded = IsExpanded;

            // Only one panel is open at a time.
            mPermissionsPanel.CollapseAllPanels();

            if (!bWasExpanded)
                Expand();
        }

        void Header_KeyDown(object sender, KeyEventArgs e)
        {
            // Setting Handled keeps the arrow key from also being processed by parent controls.
            // Other keys pass through untouched.
            if (e.Key == Key.Up)
            {
                mPermissionsPanel.MoveToPrevious(this);
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Down)
            {
                mPermissionsPanel.MoveToNext(this);
                e.Handled = true;
            }
        }

        void BuildComponents(
            IEnumerable<string> permissions,
            ICollection<string> allowed,
            ICollection<string> denied)
        {
            AvatarImage avatar = new AvatarImage
            {
                UserName = mMember.Name,
                IsGroup = mMember.IsGroup,
                Width = AVATAR_SIZE,
                Height = AVATAR_SIZE
            };

            TextBlock name = TextBlocks.CreateTextBlock(mMember.Name);
            name.VerticalAlignment = VerticalAlignment.Center;
            name.Margin = new Thickness(5, 0, 0, 0);

            mHeader = new Button
            {
                Content = EntriesPacker.CreateHPanel(0, avatar, name),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Left
            };
            mEventExceptionsCatcher.SetClickEvent(mHeader, Header_Click);
            mEventExceptionsCatcher.SetKeyDownEvent(mHeader, Header_KeyDown);

            // The left margin of avatar size plus 10 indents the grid past the avatar. The three
            // columns are 200, 100 and 100 pixels wide, for the name, allowed and denied.
            mContent = new Grid { IsVisible = false, Margin = new Thickness(AVATAR_SIZE + 10, 5, 0, 5) };
            mContent.ColumnDefinitions = new ColumnDefinitions("200,100,100");
            // Row 0 is the heading: an empty cell above the permission names, then the two column
            // titles.
            AddRow(
                TextBlocks.CreateTextBlock(string.Empty),
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.PermissionsAllowed)),
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.PermissionsDenied)));

            foreach (string permission in permissions)
            {
                CheckBox allowedCheckBox = Checkboxes.CreateCheckBox();
                // Each permission gets a new pair of check boxes. If a name repeats in
                // permissions, the dictionary keeps only the last pair, while both rows are shown.
                allowedCheckBox.IsChecked = allowed.Contains(permission);
                mAllowed[permission] = allowedCheckBox;

                CheckBox deniedCheckBox = Checkboxes.CreateCheckBox();
                deniedCheckBox.IsChecked = denied.Contains(permission);
                mDenied[permission] = deniedCheckBox;

                AddRow(TextBlocks.CreateTextBlock(permission), allowedCheckBox, deniedCheckBox);
            }

            Children.Add(mHeader);
            Children.Add(mContent);
        }

        /// <summary>
        /// Each call appends one auto-height row and places the cells in columns by their position,
        /// so the first cell goes in column 0.
        /// </summary>
        void AddRow(params Control[] cells)
        {
            int row = mContent.RowDefinitions.Count;
            mContent.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

            for (int column = 0; column < cells.Length; column++)
            {
                Grid.SetRow(cells[column], row);
                Grid.SetColumn(cells[column], column);
                mContent.Children.Add(cells[column]);
            }
        }

        Button mHeader;
        Grid mContent;

        readonly Dictionary<string, CheckBox> mAllowed = new Dictionary<string, CheckBox>();
        readonly Dictionary<string, CheckBox> mDenied = new Dictionary<string, CheckBox>();
        readonly IPermissionsPanel mPermissionsPanel;
        readonly SecurityMember mMember;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// This size sets both the avatar and, through the grid margin, the indentation of the
        /// check boxes.
        /// </summary>
        const double AVATAR_SIZE = 22;
    }
}
