/*
 * Defines a three-column table of branch expansion rules (source branch, destination branch,
 * user-defined flag) and builds the columns, sort comparers, cell renderer, search-value and
 * filter delegates it needs. Each column is identified by its localized header string, which
 * serves both as the comparer key and as the column name passed to
 * ExpansionRuleInfoView.GetColumnText. The renderer, search and filter delegates capture the
 * source and target repository specs and all turn a rule into text through that call. BuildColumns
 * stores the column names in a static field that BuildFilterFunction reads, so BuildColumns has to
 * run first.
 */
using System;
using System.Collections.Generic;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.Items.Dialogs
{
    /// <summary>
    /// Class that contains either definition values for the table, and the associated functions.
    /// </summary>
    internal class BranchExpansionRulesTableDefinition
    {
        internal const string NAME = "BranchExpansionRulesTable";

        /// <summary>
        /// Shared by every table instance and stays null until BuildColumns assigns it; each later
        /// BuildColumns call replaces it.
        /// </summary>
        private static List<string> mColumnNames;

        private const int SOURCE_BRANCH_COLUMN_WIDTH = 350;
        private const int DESTINATION_BRANCH_COLUMN_WIDTH = 350;

        internal static PlasticTableColumn[] BuildColumns()
        {
            // The column order here fixes the order of mColumnNames used by the filter.
            PlasticTableColumn[] result = new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.SourceBranchColumn),
                    SOURCE_BRANCH_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Autoexpanded),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DestinationBranchColumn),
                    DESTINATION_BRANCH_COLUMN_WIDTH,
                    PlasticTableColumn.Render.Autoexpanded),
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.UserDefinitionColumn),
                    int.MaxValue,
                    PlasticTableColumn.Render.Autoexpanded),
            };

            // Captured so that BuildFilterFunction can search the same columns without rebuilding
            // them.
            mColumnNames = PlasticTableColumn.GetColumnNames(result);

            return result;
        }

        /// <summary>
        /// The keys must match the header strings from BuildColumns exactly, because a comparer is
        /// found by column name.
        /// </summary>
        internal static Dictionary<string, IComparer<ExpansionRuleData>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<ExpansionRuleData>>()
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.SourceBranchColumn),
                    BuildPlasticTableComparer<ExpansionRuleData>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(ExpansionRuleData e)
                        {
                            // Sorting uses the raw branch name, not the text the cell shows.
                            return e.SourceBranch.Name;
                        })
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.DestinationBranchColumn),
                    BuildPlasticTableComparer<ExpansionRuleData>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(ExpansionRuleData e)
                        {
                            return e.DestinationBranch.Name;
                        })
                },
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.UserDefinitionColumn),
                    BuildPlasticTableComparer<ExpansionRuleData>.Build(
                        PlasticTableColumn.Type.String,
                        delegate(ExpansionRuleData e)
                        {
                            // The flag is sorted as text, so "False" comes before "True".
                            return e.IsUserDefined.ToString();
                        })
                },
            };
        }

        internal static Func<string, ExpansionRuleData, PlasticTableCell> BuildCellRenderFunction(
            RepositorySpec sourceRepSpec, RepositorySpec targetRepSpec)
        {
            // The renderer receives the column header string and uses it to ask GetColumnText
            // which field of the rule to show.
            return delegate (string columnName, ExpansionRuleData rule)
            {
                return new PlasticTableCell(
                    ExpansionRuleInfoView.GetColumnText(
                        rule, sourceRepSpec, targetRepSpec, columnName));
            };
        }

        internal static Func<ExpansionRuleData, string> BuildSearchValueFunction(
            RepositorySpec sourceRepSpec, RepositorySpec targetRepSpec)
        {
            // Only the source branch column text is searched, so typing a destination branch name
            // will not match.
            return delegate(ExpansionRuleData rule)
            {
                return ExpansionRuleInfoView.GetColumnText(
                rule, sourceRepSpec, targetRepSpec,
                PlasticLocalization.GetString(PlasticLocalization.Name.SourceBranchColumn));
            };
        }

        internal static Func<
            string,
            IList<ExpansionRuleData>,
            IList<ExpansionRuleData>> BuildFilterFunction(RepositorySpec sourceRepSpec, RepositorySpec targetRepSpec)
        {
            // Each call builds a new TableFilter and returns its bound Filter method, which reads
            // mColumnNames as it stands at this call.
            return new TableFilter<ExpansionRuleData>(
                mColumnNames,
                GetColumnTextFunction(sourceRepSpec, targetRepSpec)).Filter;
        }

        /// <summary>
        /// Shared text adapter so that filtering sees the same text the cells display.
        /// </summary>
        static Func<string, ExpansionRuleData, string> GetColumnTextFunction(
            RepositorySpec sourceRepSpec, RepositorySpec targetRepSpec)
        {
            return delegate (string columnName, ExpansionRuleData rule)
            {
                return ExpansionRuleInfoView.GetColumnText(
                    rule, sourceRepSpec, targetRepSpec, columnName);
            };
        }
    }
}
