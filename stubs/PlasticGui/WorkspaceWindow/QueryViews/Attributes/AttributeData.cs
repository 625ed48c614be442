// Stands in for the GUI library's answer of the create/edit attribute dialog.
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Attributes
{
    public class AttributeData
    {
        public RepositorySpec RepSpec { get; }
        // null when the attribute is being created.
        public AttributeInfo AttributeInfo { get; }
        public string Name { get; }
        public string Comment { get; }
        public bool Result { get; set; }

        public AttributeData(
            RepositorySpec repSpec, AttributeInfo attributeInfo, string name, string comment)
        {
            RepSpec = repSpec;
            AttributeInfo = attributeInfo;
            Name = name;
            Comment = comment;
        }
    }
}
