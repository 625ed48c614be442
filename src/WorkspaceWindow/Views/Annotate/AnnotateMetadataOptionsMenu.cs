/*
 * Builds the four check items of the annotate view's options submenu and keeps the options in step
 * with them. BuildMenuItems stores the options and the items it creates. Any click copies the
 * check state of all four items into those options and hands them to the listener.
 * DisposeMenuItems unhooks the items from the last build.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Annotate;

namespace PlasticAvalonia.WorkspaceWindow.Views.Annotate
{
    internal interface IAnnotateMetadataOptionsListener
    {
        void OnMetadataOptionsChanged(AnnotateMetadataOptions options);
    }

    /// <summary>
    /// The Options submenu of the annotate view: one check item for each piece of data shown
    /// beside the lines. Each click changes the options and tells the listener.
    /// </summary>
    internal class AnnotateMetadataOptionsMenu
    {
        internal AnnotateMetadataOptionsMenu(IAnnotateMetadataOptionsListener listener)
        {
            mListener = listener;
        }

        internal List<MenuItem> BuildMenuItems(AnnotateMetadataOptions options)
        {
            // Held so each click writes the check states back into the options held here.
            mOptions = options;

            mChangesetMenuItem = BuildCheckItem(
                PlasticLocalization.Name.ChangesetColumn, options.ShowChangeset);
            mAuthorMenuItem = BuildCheckItem(
                PlasticLocalization.Name.OwnerColumn, options.ShowAuthor);
            mDateMenuItem = BuildCheckItem(
                PlasticLocalization.Name.DateColumn, options.ShowDate);
            mBranchMenuItem = BuildCheckItem(
                PlasticLocalization.Name.BranchColumn, options.ShowBranch);

            return new List<MenuItem> {
                mChangesetMenuItem, mAuthorMenuItem, mDateMenuItem, mBranchMenuItem };
        }

        /// <summary>
        /// Unhooks the four items stored by the latest BuildMenuItems; items from earlier builds
        /// keep their handler.
        /// </summary>
        internal void DisposeMenuItems()
        {
            foreach (MenuItem item in new[] {
                mChangesetMenuItem, mAuthorMenuItem, mDateMenuItem, mBranchMenuItem })
                mEventExceptionsCatcher.UnsetClickEvent(item, OptionMenuItem_Click);
        }

        void OptionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // All four flags are copied, not only the clicked one, so after a click the options
            // match the four check marks.
            mOptions.ShowChangeset = mChangesetMenuItem.IsChecked;
            mOptions.ShowAuthor = mAuthorMenuItem.IsChecked;
            mOptions.ShowDate = mDateMenuItem.IsChecked;
            mOptions.ShowBranch = mBranchMenuItem.IsChecked;

            mListener.OnMetadataOptionsChanged(mOptions);
        }

        MenuItem BuildCheckItem(PlasticLocalization.Name text, bool bIsChecked)
        {
            MenuItem result = MenuBuilder.BuildMenuItem(PlasticLocalization.GetString(text));
            // The item shows a check mark whose state the click handler reads back.
            result.ToggleType = MenuItemToggleType.CheckBox;
            result.IsChecked = bIsChecked;
            mEventExceptionsCatcher.SetClickEvent(result, OptionMenuItem_Click);
            return result;
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        AnnotateMetadataOptions mOptions;
        MenuItem mChangesetMenuItem;
        MenuItem mAuthorMenuItem;
        MenuItem mDateMenuItem;
        MenuItem mBranchMenuItem;

        readonly IAnnotateMetadataOptionsListener mListener;
    }
}
