/*
 * Checks how BranchesListModel groups a repository's branches into sections and filters them.
 * Three branches are created from the main branch's changeset, and all branches are fetched with a
 * find query. ClassifiedBranchesList sorts them using the ancestor GUID list, the main branch GUID
 * and the source branch id. The model lists each section header followed by its branches, leaving
 * out the source branch. A filter then hides the branches that don't match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xunit;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchesList;

using PlasticAvalonia.WorkspaceWindow.BranchesList;

namespace PlasticAvalonia.Tests.Core
{
    [Collection("Home")]
    public class BranchesListModelTests
    {
        [Fact]
        public void RepositoryBranchesAreListedInSectionsWithoutTheSourceAndNarrowedByTheFilter()
        {
            using (new TempHome())
            {
                RepositorySpec repSpec = StandInServer.Store.CreateRepository(TempHome.SERVER, "code").GetRepSpec();
                long root = Plastic.API.GetMainBranch(repSpec).Changeset;
                BranchInfo source = StandInServer.Repository.CreateBranch(repSpec, "/main/source", root, null);
                BranchInfo ancestor = StandInServer.Repository.CreateBranch(repSpec, "/main/ancestor", root, null);
                StandInServer.Repository.CreateBranch(repSpec, "/main/other", root, null);

                QueryResult result = Plastic.API.FindQuery(repSpec, "find branch");

                BranchesListModel model = new BranchesListModel(
                    new ClassifiedBranchesList(
                        result.Result[0].Cast<BranchInfo>().ToList(),
                        new List<Guid> { ancestor.GUID },
                        WellKnownGuids.MainBranch,
                        source.Id),
                    "Ancestors");

                string codeline = PlasticLocalization.GetString(PlasticLocalization.Name.SectionCodeline);
                string others = PlasticLocalization.GetString(PlasticLocalization.Name.SectionOtherBranches);

                // Expected order: the codeline section with /main, the ancestors section titled
                // with the label passed to the model, then the other branches; /main/source is
                // absent.
                Assert.Equal(
                    new[] { codeline, "/main", "Ancestors", "/main/ancestor", others, "/main/other" },
                    model.ItemsSource.Select(Describe));

                // The filter "OTH" matches /main/other despite the case difference, and the
                // sections left without branches lose their headers as well.
                model.ApplyFilter(new Filter("OTH"));

                Assert.Equal(new[] { others, "/main/other" }, model.ItemsSource.Select(Describe));
            }
        }

        /// <summary>
        /// ItemsSource mixes branch rows and section headers; anything that is not a BranchInfo is
        /// cast to SectionInfo.
        /// </summary>
        static string Describe(object item)
        {
            if (item is BranchInfo)
                return ((BranchInfo)item).Name;

            return ((SectionInfo)item).SectionName;
        }
    }
}
