/*
 * A thin shell around one PropertiesPanel created by Build; the panel fills this dock panel and
 * every other member just forwards to it, so its lifetime ends with Dispose.
 */
using Avalonia.Controls;

using Codice.CM.Common;
using PlasticGui;

using PlasticAvalonia.WorkspaceWindow.Views.Properties;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes
{
    /// <summary>
    /// The attributes view's details pane: the selected attribute type's properties and its
    /// editable comment. Attribute types have no diffs, so the header launches none.
    /// </summary>
    internal class AttributesDetailsView : DockPanel
    {
        internal static AttributesDetailsView Build(
            RepositorySpec repSpec, IWorkspaceWindow workspaceWindow, Window window)
        {
            // The null and the two flags go to the PropertiesPanel constructor as given.
            return new AttributesDetailsView(
                new PropertiesPanel(repSpec, null, workspaceWindow, false, true));
        }

        AttributesDetailsView(PropertiesPanel propertiesPanel)
        {
            mPropertiesPanel = propertiesPanel;
            Children.Add(propertiesPanel);
        }

        internal void UpdateSelectedObject(RepositorySpec repSpec, AttributeInfo attribute)
        {
            // The repository spec is set before the object, so the panel reads the new attribute
            // together with the repository it belongs to.
            mPropertiesPanel.UpdateRepositorySpec(repSpec);
            mPropertiesPanel.UpdateSelectedObject(attribute);
        }

        internal void Refresh()
        {
            mPropertiesPanel.Refresh();
        }

        internal void Clear()
        {
            mPropertiesPanel.Clear();
        }

        internal void Dispose()
        {
            mPropertiesPanel.Dispose();
        }

        readonly PropertiesPanel mPropertiesPanel;
    }
}
