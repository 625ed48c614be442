using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes.Tooltip
{
    /// <summary>
    /// Data for one hover tooltip. ShapeType decides which labels show and which diff the object
    /// link opens; BranchInfo must be set for changesets, since the branch name is read from it.
    /// </summary>
    internal class ShapeTooltipInfo
    {
        internal ShapeType ShapeType;
        internal RepositorySpec RepositorySpec;
        internal BranchInfo BranchInfo;

        /// <summary>
        /// Only valid when ShapeType is Changeset, to show a choice for
        /// viewing the branch diff or the changeset diff
        /// </summary>
        internal long ChangesetId;

        internal string ObjectName;
        internal string CreationDate;
        internal string Owner;
        internal string Comment;
    }
}
