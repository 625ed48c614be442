/*
 * Checks that the attributes view lists a repository's attribute types and that the text filter
 * narrows them. The test class itself plays every role the fill needs: query text, filter text,
 * content or empty-state switch, and filterable view. It builds a PlasticTable from the attributes
 * view's column, render, search, compare and filter definitions and hands it to
 * FillAttributesView.FillView. The row models are then read back as AttributeInfo. Changing
 * mFilterText and calling UpdateView shows the re-filtered rows.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Headless.XUnit;
using Xunit;

using AppUiFramework;
using AppUiFramework.DataGrid.Table;
using Codice.Client.BaseCommands.LayoutFilters;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.QueryViews;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Filters;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes;

namespace PlasticAvalonia.Tests.QueryViews
{
    [Collection("Home")]
    public class AttributesFillTests :
        IGetQueryText, IGetFilterText, FillAttributesView.IShowContentView, FiltersPanel.IFilterableView
    {
        [AvaloniaFact]
        public void AttributeTypesOfTheRepositoryAreListedAndNarrowedByTheTextFilter()
        {
            using (DialogDriver driver = new DialogDriver())
            {
                WorkspaceInfo wkInfo = ExplorerDialogsTests.CreateWorkspaceWithCheckin(driver, "first");
                RepositorySpec repSpec = StandInServer.Workspaces.GetRepositorySpec(wkInfo);
                // Two types are created: status with the text "where the work is", and priority
                // with none. The later filter text matches only status's text.
                StandInServer.Repository.CreateAttributeType(repSpec, "status", "where the work is");
                StandInServer.Repository.CreateAttributeType(repSpec, "priority", null);

                // The test object is passed three times: as the query text source, the filter text
                // source and the content view.
                FillAttributesView fill = new FillAttributesView(this, this, this);
                string attributeColumn = PlasticLocalization.GetString(PlasticLocalization.Name.AttributeLabel);
                // Built from the attributes view's own definitions, so the table renders,
                // searches, sorts and filters like the real view. The same localized label is
                // passed as the column name. The last argument hands the table
                // fill.ShowContentOrEmptyState.
                PlasticTable<object> table = new PlasticTable<object>(
                    QueryViewTableDefinition.BuildColumns(ViewType.AttributesView),
                    QueryViewTableDefinition.BuildCellRenderFunction(
                        fill, PlasticImages.Name.TableElemStatusUnknown, attributeColumn, null, null),
                    QueryViewTableDefinition.BuildSearchValueFunction(fill, attributeColumn),
                    EqualityComparer<object>.Default,
                    QueryViewTableDefinition.BuildColumnComparers(ViewType.AttributesView, fill),
                    QueryViewTableDefinition.BuildFilterFunction(fill),
                    1,
                    attributeColumn,
                    true,
                    "AttributesTable",
                    new Thickness(),
                    fill.ShowContentOrEmptyState);

                fill.FillView(
                    table,
                    wkInfo,
                    null,
                    new ProgressControlsForDialogs(new ValidationArea().Progress, new ValidationArea().Label),
                    GuiHelp.ForPlastic(),
                    new GuiHelpEvents(),
                    null,
                    new FiltersPanel(wkInfo, repSpec,
                        PlasticGui.WorkspaceWindow.Filters.FilterableViewType.Attributes, this),
                    new QueryPanel(wkInfo, null, ViewType.AttributesView, "find attributetype"));
                // Lets the fill's pending work finish before the rows are read.
                DialogDriver.RunPendingWork();

                // Names are sorted before they are compared, so the table's row order does not
                // matter.
                Assert.Equal(new[] { "priority", "status" }, Names(table));
                // ShowContentPanel sets mbContentShown and ShowEmptyStatePanel clears it. True
                // means the last call showed content.
                Assert.True(mbContentShown);

                // "the work" appears only in status's text, so priority should drop out.
                mFilterText = "the work";
                fill.UpdateView(table);

                Assert.Equal(new[] { "status" }, Names(table));
            }
        }

        /// <summary>
        /// Sorted by name, and each row model must be an AttributeInfo or the cast throws.
        /// </summary>
        static IEnumerable<string> Names(PlasticTable<object> table)
        {
            return table.Table.Rows.Select(r => ((AttributeInfo)r.Model).Name).OrderBy(n => n);
        }

        string IGetQueryText.Get()
        {
            return "find attributetype";
        }

        string IGetFilterText.Get()
        {
            return mFilterText;
        }

        /// <summary>
        /// Clearing resets the text to empty rather than null.
        /// </summary>
        void IGetFilterText.Clear()
        {
            mFilterText = string.Empty;
        }

        void FillAttributesView.IShowContentView.ShowContentPanel()
        {
            mbContentShown = true;
        }

        void FillAttributesView.IShowContentView.ShowEmptyStatePanel(string explanationText, bool showResetFilterButton)
        {
            mbContentShown = false;
        }

        /// <summary>
        /// No-op: the test never drives the filters panel's apply action.
        /// </summary>
        void FiltersPanel.IFilterableView.ApplyFilter(bool bRefreshView)
        {
        }

        /// <summary>
        /// Returns false, and nothing else happens here.
        /// </summary>
        bool FiltersPanel.IFilterableView.ApplyDateFilter(DateFilter oldFilter, DateFilter newFilter)
        {
            return false;
        }

        /// <summary>
        /// Starts empty, so the first fill sees no filter text.
        /// </summary>
        string mFilterText = string.Empty;
        bool mbContentShown;
    }
}
