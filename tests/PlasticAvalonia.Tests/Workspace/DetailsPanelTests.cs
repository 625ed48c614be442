/*
 * Builds the explorer's details panel over a fixture workspace tree and checks the properties it
 * shows for a file. An ExpandedTree is reloaded, the /a.txt node is found, and its branch data is
 * loaded until the callback flags it done. The node is given to the panel while it is closed, and
 * the panel is then opened. GetProperties reads the shown name and value pairs from the
 * PropertiesPanel that FindPropertiesPanel finds.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Xunit;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

using PlasticAvalonia.Tests.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Details;
using PlasticAvalonia.WorkspaceWindow.Views.Details.Preview;

namespace PlasticAvalonia.Tests.Workspace
{
    [Collection("Home")]
    public class DetailsPanelTests
    {
        /// <summary>
        /// The explorer's details panel as ItemsView builds it: a node selected while the panel
        /// is closed shows once it opens.
        /// </summary>
        [AvaloniaFact]
        public void OpeningTheDetailsShowsTheSelectedItemsFileAndLoadedRevision()
        {
            using (WorkspaceFixture wk = new WorkspaceFixture())
            {
                bool bBranchesLoaded = false;
                ExpandedTree expandedTree = new ExpandedTree(
                    wk.WkInfo, new LockStatusCache(), () => bBranchesLoaded = true);
                expandedTree.Reload();
                ExpandedTreeNode file = expandedTree.GetRootNode().GetChildren()
                    .Cast<ExpandedTreeNode>().Single(n => n.RelativePath == "/a.txt");
                // Branch data loads in the background; the wait ends when the callback sets the
                // flag.
                expandedTree.QueueBranchLoadIfNecessary(file);
                DialogDriver.WaitFor(() => bBranchesLoaded);

                DetailsPanel panel = new DetailsPanel(
                    wk.WkInfo, new ItemsViewPreviewDescriptorBuilder(), () => { });
                panel.ShowFSAttributes(file);
                // A panel that is not open shows no properties yet, even with a node set.
                Assert.Empty(GetProperties(panel));

                // Opening the panel is what shows the node set earlier.
                panel.OnViewOpened();

                Dictionary<string, string> properties = GetProperties(panel);
                Assert.Equal("a.txt", properties[Name(PlasticLocalization.Name.NameColumn)]);
                Assert.Equal("/a.txt", properties[Name(PlasticLocalization.Name.ItemColumn)]);
                Assert.Equal("6", properties[Name(PlasticLocalization.Name.SizeColumn)]);
                Assert.Equal("1", properties[Name(PlasticLocalization.Name.ChangesetColumn)]);
                Assert.Equal("/main", properties[Name(PlasticLocalization.Name.BranchColumn)]);
                Assert.Equal("alice", properties[Name(PlasticLocalization.Name.OwnerColumn)]);
            }
        }

        static Dictionary<string, string> GetProperties(DetailsPanel panel)
        {
            // The properties are a ScrollViewer over a Grid of TextBlocks that alternate name and
            // value. For example, texts 0 and 1 give the pair ("Name", "a.txt"). A repeated name
            // keeps its last value.
            Grid rows = (Grid)((ScrollViewer)FindPropertiesPanel(panel)).Content;
            List<TextBlock> texts = rows.Children.Cast<TextBlock>().ToList();

            Dictionary<string, string> result = new Dictionary<string, string>();
            for (int i = 0; i < texts.Count; i += 2)
                result[texts[i].Text] = texts[i + 1].Text;
            return result;
        }

        /// <summary>
        /// Searches depth first through Panel children and Decorator children and returns the first
        /// PropertiesPanel found. Other controls are not looked into, so it returns null if the
        /// panel sits below one of them.
        /// </summary>
        static PropertiesPanel FindPropertiesPanel(Control control)
        {
            if (control is PropertiesPanel)
                return (PropertiesPanel)control;

            IEnumerable<Control> children = control is Panel ? ((Panel)control).Children :
                control is Decorator && ((Decorator)control).Child != null ?
                    new[] { ((Decorator)control).Child } : new Control[0];

            foreach (Control child in children)
            {
                PropertiesPanel result = FindPropertiesPanel(child);
                if (result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Localized column header, used as the key of a property row.
        /// </summary>
        static string Name(PlasticLocalization.Name name)
        {
            return PlasticLocalization.GetString(name);
        }
    }
}
