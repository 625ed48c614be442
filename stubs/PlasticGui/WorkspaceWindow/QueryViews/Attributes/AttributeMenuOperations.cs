// Stand-in for the GUI library's attribute menu contracts: what the attributes view does, the
// menu's entries and which of them the selection allows.
using System;

namespace PlasticGui.WorkspaceWindow.QueryViews.Attributes
{
    public interface IAttributeMenuOperations
    {
        int GetSelectedAttributesCount();
        void CreateAttribute();
        void EditAttribute();
        void DeleteAttribute();
        void ViewPermissions();
    }

    [Flags]
    public enum AttributeMenuOperations
    {
        None = 0,
        Create = 1 << 0,
        Edit = 1 << 1,
        Delete = 1 << 2,
        Permissions = 1 << 3
    }

    public static class AttributeMenuUpdater
    {
        public static AttributeMenuOperations GetAvailableMenuOperations(int selectedCount)
        {
            AttributeMenuOperations result = AttributeMenuOperations.Create;

            if (selectedCount == 1)
                result |= AttributeMenuOperations.Edit | AttributeMenuOperations.Permissions;

            if (selectedCount >= 1)
                result |= AttributeMenuOperations.Delete;

            return result;
        }
    }
}
