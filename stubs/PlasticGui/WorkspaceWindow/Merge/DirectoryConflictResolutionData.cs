// Stands in for the GUI library's chosen resolution of a directory conflict: the conflict, its mount, the action and the new name a rename gives.
using Codice.Client.BaseCommands.Merge;
using Codice.CM.Common.Mount;

namespace PlasticGui.WorkspaceWindow.Merge
{
    public class DirectoryConflictResolutionData
    {
        public DirectoryConflict Conflict { get; private set; }
        public object Xlink { get; private set; }
        public MountPoint Mount { get; private set; }
        public DirectoryConflictResolveActions Action { get; private set; }
        public string RenameValue { get; private set; }

        public DirectoryConflictResolutionData(
            DirectoryConflict conflict,
            object xlink,
            MountPoint mount,
            DirectoryConflictResolveActions action,
            string renameValue)
        {
            Conflict = conflict;
            Xlink = xlink;
            Mount = mount;
            Action = action;
            RenameValue = renameValue;
        }
    }
}
