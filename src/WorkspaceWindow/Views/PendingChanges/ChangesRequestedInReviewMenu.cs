/*
 * Builds the drop-down menu items for review comments that request changes, and sends the chosen
 * one back to the view. Each time the items are requested, the menu asks the view for the current
 * list through GetReviewChangesToApply. Each item's header shows a short GUID prefix and the
 * comment flattened to one line. Its Tag holds a bracketed marker. OnClick passes that marker
 * unchanged to InsertComments.
 */
using System;
using System.Collections.Generic;

using static AppUiFramework.Controls.DropDownButton;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

using Avalonia.Controls;

using Codice.CM.Common;

using Avalonia;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges
{
    internal class ChangesRequestedInReviewMenu : IDropDownMenu
    {
        internal interface IPendingChangesView
        {
            void InsertComments(string comments);
            List<CodeReviewCommentInfo> GetReviewChangesToApply();
        }

        internal ChangesRequestedInReviewMenu(IPendingChangesView view)
        {
            mView = view;
        }

        List<Control> IDropDownMenu.GetItems()
        {
            return GetChangesRequested();
        }

        void IDropDownMenu.OnClick(string tag)
        {
            mView.InsertComments(tag);
        }

        /// <summary>
        /// Returns an empty list when the view gives null or an empty list. Null entries are
        /// skipped, so there can be fewer items than list entries.
        /// </summary>
        List<Control> GetChangesRequested()
        {
            var result = new List<Control>();
            List<CodeReviewCommentInfo> changes = mView.GetReviewChangesToApply();

            if (changes == null ||
                changes.Count == 0)
                return result;

            foreach (CodeReviewCommentInfo change in changes)
            {
                if (change == null)
                    continue;

                result.Add(
                    CreateMenuItem(change.GUID, change.Comment));
            }

            return result;
        }

        /// <summary>
        /// Header and Tag share the same short GUID prefix, so the marker inserted on click refers
        /// to the comment the user saw.
        /// </summary>
        static MenuItem CreateMenuItem(
            Guid guid,
            string comment)
        {
            MenuItem result = new MenuItem();

            var firstPortionOfGuid = guid.GetShortGuidString();

            result.Header = GetMenuItemTitle(firstPortionOfGuid, comment);
            result.Tag = GetMenuItemCommentMarkup(firstPortionOfGuid);

            return result;
        }

        static string GetMenuItemTitle(
            string firstPartOfGuid,
            string comment)
        {
            // A CRLF or a lone LF becomes a single space, but a lone CR is dropped. For example,
            // "a\r\nb" and "a\nb" both give "a b", while "a\rb" gives "ab".
            var cleanComment = comment
                .Replace("\r\n", " ")
                .Replace("\n", " ")
                .Replace("\r", "");

            return string.Format("{0}: {1}",
                firstPartOfGuid,
                PlasticGui.WorkspaceWindow.PendingChanges.CommentWithEllipsis.Get(cleanComment));
        }

        static string GetMenuItemCommentMarkup(
            string firstPartOfGuid)
        {
            // Produces "[apply-change:" plus the prefix plus "]". OnClick hands this exact string
            // to InsertComments.
            return string.Format("[{0}:{1}]",
                APPLY_REVIEW_CHANGE_KEY, firstPartOfGuid);
        }

        readonly IPendingChangesView mView;

        const string APPLY_REVIEW_CHANGE_KEY = "apply-change";
    }
}
