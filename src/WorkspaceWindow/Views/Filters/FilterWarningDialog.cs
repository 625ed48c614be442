/*
 * Asks two localized questions with the Filter title, one about resetting filters and one about
 * resetting the query after a date filter change, each returning the boolean from ShowQuestion.
 */
using Codice.Client.Common;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Filters
{
    /// <summary>
    /// Asks before a typed query and the display filters of a view overrule one another.
    /// </summary>
    internal static class FilterWarningDialog
    {
        /// <summary>
        /// The title, question and button texts are each looked up by localization name.
        /// </summary>
        internal static bool UserWantsToResetFilters()
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.Filter),
                PlasticLocalization.GetString(PlasticLocalization.Name.ResetFiltersQuestion),
                PlasticLocalization.GetString(PlasticLocalization.Name.ResetFiltersButton));
        }

        internal static bool UserWantsToResetQueryAfterChangingDateFilter()
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.Filter),
                PlasticLocalization.GetString(PlasticLocalization.Name.ResetQueryQuestion),
                PlasticLocalization.GetString(PlasticLocalization.Name.ResetQueryButton));
        }
    }
}
