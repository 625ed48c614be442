/*
 * Builds a flyout menu with one item per recent comment. Each item shows a shortened first line,
 * carries the full text as a tooltip, and passes the full comment to IRecentComments.SetComments
 * when clicked. An empty list gives a single disabled item instead.
 */
using System.Collections.Generic;

using Avalonia.Controls;

using AppUiFramework.Exceptions;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    /// <summary>
    /// The menu of the user's recent check-in comments; picking one writes it into the comment
    /// box through IRecentComments.
    /// </summary>
    internal static class RecentCommentsMenu
    {
        internal interface IRecentComments
        {
            void SetComments(string comments);
        }

        internal static MenuFlyout Build(IList<string> comments, IRecentComments recentComments)
        {
            MenuFlyout result = new MenuFlyout();

            if (comments.Count == 0)
            {
                MenuItem emptyItem = new MenuItem();
                emptyItem.Header = PlasticLocalization.GetString(PlasticLocalization.Name.NoRecentComments);
                emptyItem.IsEnabled = false;
                result.Items.Add(emptyItem);
                return result;
            }

            foreach (string comment in comments)
            {
                MenuItem item = new MenuItem();
                item.Header = GetMenuText(comment);
                ToolTip.SetTip(item, comment);
                // Each foreach iteration has its own comment variable, so every item sets its own
                // text. Errors in the setter are routed through EventExceptionsCatcher.Run.
                item.Click += (sender, e) =>
                    EventExceptionsCatcher.Run(() => recentComments.SetComments(comment));
                result.Items.Add(item);
            }

            return result;
        }

        /// <summary>
        /// The first line, cut to a menu's width.
        /// </summary>
        static string GetMenuText(string comment)
        {
            // For "Fix crash\r\nin parser" the first line is "Fix crash". A first line of 100
            // characters becomes its first 80 characters followed by "...", 83 characters in all.
            string firstLine = comment.Split('\n')[0].TrimEnd('\r');

            if (firstLine.Length <= MAX_MENU_TEXT_LENGTH)
                return firstLine;

            return firstLine.Substring(0, MAX_MENU_TEXT_LENGTH) + "...";
        }

        const int MAX_MENU_TEXT_LENGTH = 80;
    }
}
