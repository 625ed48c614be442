/*
 * Collapses all panels, or moves from a given PermissionPanel to its previous or next neighbour.
 */
namespace PlasticAvalonia.WorkspaceWindow.Security
{
    interface IPermissionsPanel
    {
        void CollapseAllPanels();
        void MoveToPrevious(PermissionPanel permissionPanel);
        void MoveToNext(PermissionPanel permissionPanel);
    }
}
