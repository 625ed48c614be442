/*
 * Describes a one-column table of resolved users and a text filter over them. Every column part
 * reads only the user name, and each cell shows the same checked-member image. BuildColumns also
 * records the column names in a static field, and TableFilter.Filter hands those names to the
 * matcher. Filter therefore relies on BuildColumns having run first.
 */
using System;
using System.Collections.Generic;
using AppUiFramework.DataGrid.CellPanels;
using Codice.Client.Common;
using PlasticGui;
using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal static class UsersTableDefinition
    {
        internal const string NAME = "UsersTable";

        internal static PlasticTableColumn[] BuildColumns()
        {
            PlasticTableColumn[] columns = new PlasticTableColumn[]
            {
                new(PlasticLocalization.GetString(PlasticLocalization.Name.SecurityUserColumn),
                    USER_COLUMN_WIDTH,
                    PlasticTableColumn.Render.ImageAndText)
            };

            // The field is static, so all tables share it and the last BuildColumns call decides
            // which names Filter uses.
            mColumnNames = PlasticTableColumn.GetColumnNames(columns);
            return columns;
        }

        internal static Dictionary<string, IComparer<ResolvedUser>> BuildColumnComparers()
        {
            Dictionary<string, IComparer<ResolvedUser>> result = new()
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.SecurityUserColumn),
                    BuildPlasticTableComparer<ResolvedUser>.Build(
                    PlasticTableColumn.Type.Name, s => s.Name)
                }
            };

            return result;
        }

        internal static Func<string, ResolvedUser, PlasticTableCell> BuildCellRenderFunction()
        {
            return (columnName, user) =>
            {
                return new(user.Name, PlasticImages.GetImage(PlasticImages.Name.SelectMemberChecked), PlasticTableCell.StyleType.Normal);
            };
        }

        internal static Func<ResolvedUser, string> BuildSearchValueFunction()
        {
            return user =>
            {
                return user.Name;
            };
        }

        const int USER_COLUMN_WIDTH = 500;

        static List<string> mColumnNames;

        internal static class TableFilter
        {
            internal static IList<ResolvedUser> Filter(
                string filterText,
                IList<ResolvedUser> users)
            {
                // A null or empty filter returns the same list instance rather than a copy.
                if (string.IsNullOrEmpty(filterText))
                    return users;

                // Users that match keep their original order in the new list.
                Filter filter = new(filterText);

                List<ResolvedUser> filtered = new();

                // One wrapper is reused across the loop and pointed at each user in turn, instead
                // of allocating one per user.
                FilterableSecurityMember filterableSecurityMember = new();

                foreach (ResolvedUser user in users)
                {
                    filterableSecurityMember.SetSecurityMemberToCheck(
                        user);

                    bool isMatch = filter.IsMatch(
                        filterableSecurityMember,
                        mColumnNames);

                    if (isMatch)
                        filtered.Add(user);
                }

                return filtered;
            }

            /// <summary>
            /// Adapts a ResolvedUser to the row interface the filter matcher expects.
            /// </summary>
            internal class FilterableSecurityMember : Filter.IFilterableRow
            {
                internal void SetSecurityMemberToCheck(ResolvedUser securityMember)
                {
                    mSecurityMember = securityMember;
                }

                /// <summary>
                /// The column name is ignored, so every column's text is the user name and a match
                /// on any column means a match on the name.
                /// </summary>
                string Filter.IFilterableRow.GetColumnText(string columnName)
                {
                    return mSecurityMember.Name;
                }

                ResolvedUser mSecurityMember;
            }
        }
    }
}
