/*
 * Builds the data shown in the tooltip of a Branch Explorer shape. ForShape first finds the
 * repository from the shape's tag; for a label it uses the tag of the changeset the label sits on.
 * If no repository is found, it returns an empty info. Otherwise it resolves the repository object
 * behind the draw info and fills in the branch, changeset id, name, creation date, owner and
 * comment. When the object is not itself a branch, the branch is fetched through the API.
 */
using System;

using Avalonia;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;

using Codice.CM.Common;
using Codice.Client.BaseCommands.BranchExplorer;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization;


namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes.Tooltip
{
    internal static class GetShapeTooltipInfo
    {
        internal static ShapeTooltipInfo ForShape(VirtualShape shape)
        {
            ShapeTooltipInfo shapeTooltipInfo = new();

            RepositorySpec repSpec = GetRepositorySpecFromDrawInfo(shape.DrawInfo);

            if (repSpec is null)
                return shapeTooltipInfo;

            RepObjectInfo repObject = BranchExplorerObjectResolver.GetRepObjectInfo(repSpec, shape.DrawInfo);
            shapeTooltipInfo.ShapeType = shape.ShapeType;
            shapeTooltipInfo.BranchInfo = GetBranchInfo(repObject, repSpec, shape.DrawInfo);
            shapeTooltipInfo.ChangesetId = GetChangesetId(repObject);
            shapeTooltipInfo.RepositorySpec = repSpec;
            shapeTooltipInfo.ObjectName = RepObjectPropertiesView.GetName(repObject);
            shapeTooltipInfo.CreationDate = RepObjectPropertiesView.GetCreationDateString(repObject);
            shapeTooltipInfo.Owner = RepObjectPropertiesView.GetOwner(repSpec.Server, repObject);
            shapeTooltipInfo.Comment = RepObjectPropertiesView.GetComment(repObject).ReplaceTabsBySpaces();
            return shapeTooltipInfo;
        }

        static RepositorySpec GetRepositorySpecFromDrawInfo(ObjectDrawInfo drawInfo)
        {
            LabelDrawInfo labelDrawInfo = drawInfo as LabelDrawInfo;
            // A label's own tag is not read; the BrExObject comes from the changeset it is
            // attached to. A null tag or a null SourceRepInfo yields null, and ForShape then
            // returns the empty info.
            BrExObject objectTag = labelDrawInfo is not null
                ? (BrExObject)labelDrawInfo.Changeset.Tag
                : (BrExObject) drawInfo.Tag;

            if (objectTag is null)
                return null;

            return objectTag.SourceRepInfo?.GetRepSpec();
        }

        static BranchInfo GetBranchInfo(
            RepObjectInfo repObject, RepositorySpec repSpec, ObjectDrawInfo objectDrawInfo)
        {
            if (repObject is BranchInfo)
                return (BranchInfo)repObject;

            // For changesets and labels the branch id comes from the draw info; any other
            // non-branch shape passes Guid.Empty to the lookup.
            return PlasticGui.Plastic.API.GetBranchInfo(repSpec, GetBranchId(objectDrawInfo));
        }

        static Guid GetBranchId(ObjectDrawInfo objectDrawInfo)
        {
            if (objectDrawInfo is ChangesetDrawInfo)
                return ((ChangesetDrawInfo)objectDrawInfo).BranchId;

            if (objectDrawInfo is LabelDrawInfo)
                return ((LabelDrawInfo)objectDrawInfo).Changeset.BranchId;

            return Guid.Empty;
        }

        static long GetChangesetId(RepObjectInfo repObject)
        {
            if (repObject is ChangesetInfo)
                return ((ChangesetInfo)repObject).ChangesetId;

            if (repObject is MarkerInfo)
                return ((MarkerInfo)repObject).Changeset;

            // -1 means the object is neither a changeset nor a marker, as with a branch shape.
            return -1;
        }
    }
}
