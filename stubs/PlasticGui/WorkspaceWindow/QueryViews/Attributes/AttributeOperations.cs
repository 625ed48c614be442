// Stand-in for the GUI library's attribute type operations behind the attributes view's menu:
// create, edit (rename and comment) and delete attribute types.
using System.Collections.Generic;

using Codice.Client.Common;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.QueryViews.Attributes
{
    public class AttributeOperations
    {
        public AttributeOperations(IWorkspaceWindow workspaceWindow, IProgressControls progressControls)
        {
            mWorkspaceWindow = workspaceWindow;
            mProgressControls = progressControls;
        }

        public void CreateAttribute(AttributeData data)
        {
            if (data == null || !data.Result)
                return;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.CreatingAttribute,
                () => Repository.CreateAttributeType(data.RepSpec, data.Name, data.Comment),
                RefreshView);
        }

        public void EditAttribute(AttributeData data)
        {
            if (data == null || !data.Result)
                return;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.EditingAttribute,
                () => Repository.EditAttributeType(
                    data.RepSpec, data.AttributeInfo.Id, data.Name, data.Comment),
                RefreshView);
        }

        // The attribute types go with the values given to objects.
        public void DeleteAttribute(IList<RepositorySpec> repSpecs, IList<AttributeInfo> attributes)
        {
            if (!GuiMessage.ShowQuestion(
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteAttributesTitle),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.DeleteAttributesQuestion, attributes.Count),
                    PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton)))
                return;

            RepObjectOperation.Run(mProgressControls, PlasticLocalization.Name.DeletingAttributes,
                () =>
                {
                    for (int i = 0; i < attributes.Count; i++)
                        Repository.DeleteObject(repSpecs[i], attributes[i].Id);
                },
                RefreshView);
        }

        void RefreshView()
        {
            mWorkspaceWindow.RefreshView(ViewType.AttributesView);
        }

        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly IProgressControls mProgressControls;
    }
}
