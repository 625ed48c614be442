/*
 * Enumerates the kinds of virtual shapes in the branch explorer: column headers and columns,
 * changesets, branches and their captions, empty branches, labels, and three link kinds.
 */
using Avalonia.Controls;
using Avalonia.Media;

using PlasticGui.WorkspaceWindow.BranchExplorer;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Utils;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    internal enum ShapeType
    {
        ColumnHeader,
        Column,
        Changeset,
        Branch,
        BranchCaption,
        EmptyBranch,
        Label,
        ChangesetParentLink,
        BranchParentLink,
        MergeLink
    }
}
