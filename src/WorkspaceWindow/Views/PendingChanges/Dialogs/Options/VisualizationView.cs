/*
 * Stacks three bold check boxes that choose how pending changes are laid out, and exposes them so
 * the owning dialog reads and sets their state; this page keeps no state of its own.
 */
using Avalonia.Controls;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options
{
    /// <summary>
    /// Page of check boxes choosing how the pending changes are laid out: in changelists, by
    /// type of change, as a folder tree.
    /// </summary>
    internal class VisualizationView : StackPanel
    {
        internal CheckBox GroupInChangeListsCheckBox { get { return mGroupInChangeListsCheckBox; } }
        internal CheckBox GroupInCategoriesCheckBox { get { return mGroupInCategoriesCheckBox; } }
        internal CheckBox ViewAsATreeCheckBox { get { return mViewAsATreeCheckBox; } }

        internal VisualizationView()
        {
            mGroupInChangeListsCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.PendingChangesGroupInChangeLists));

            mGroupInCategoriesCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.PendingChangesGroupInCategories));

            mViewAsATreeCheckBox = PendingChangesOptionsControlBuilder.CreateDemiBoldCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.PendingChangesViewAsATree));

            // The boxes are added in this order, which is also their order on screen. Nothing here
            // links them, so any combination can be checked.
            Children.Add(mGroupInChangeListsCheckBox);
            Children.Add(mGroupInCategoriesCheckBox);
            Children.Add(mViewAsATreeCheckBox);
        }

        /// <summary>
        /// Created once in the constructor and returned unchanged by the properties.
        /// </summary>
        readonly CheckBox mGroupInChangeListsCheckBox;
        readonly CheckBox mGroupInCategoriesCheckBox;
        readonly CheckBox mViewAsATreeCheckBox;
    }
}
