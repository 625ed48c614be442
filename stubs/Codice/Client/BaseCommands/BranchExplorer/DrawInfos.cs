// Stand-in for the client library's branch explorer draw infos: where each branch, changeset,
// label, column and link of the diagram goes, pointing to each other by reference.
using System;

using Codice.CM.Common;

namespace Codice.Client.BaseCommands.BranchExplorer
{
    public class BrExRectangle
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public int Left { get { return X; } }
        public int Top { get { return Y; } }
        public int Right { get { return X + Width; } }
        public int Bottom { get { return Y + Height; } }

        public BrExRectangle(int left, int top, int width, int height)
        {
            X = left;
            Y = top;
            Width = width;
            Height = height;
        }
    }

    public class ObjectDrawInfo
    {
        public BrExRectangle Bounds { get; set; }
        public object Tag { get; set; }
        public Guid Guid { get; set; }
        // the view's virtual shape drawing this object
        public object Visual { get; set; }
    }

    public class CaptionedObjectDrawInfo : ObjectDrawInfo
    {
        public string Caption { get; set; }
    }

    // A changeset can be both the base and the destination of a merge.
    [Flags]
    public enum ContributorRole
    {
        None = 0,
        Base = 1,
        Destination = 2,
        Incoming = 4
    }

    public class ChangesetDrawInfo : CaptionedObjectDrawInfo
    {
        public int Column { get; set; }
        public BranchDrawInfo Branch { get; set; }
        public Guid BranchId { get { return Branch == null ? Guid.Empty : Branch.Guid; } }
        public ChangesetDrawInfo Parent { get; set; }
        public ChangesetDrawInfo RelevantParent { get; set; }
        public bool IsWorkspaceChangeset { get; set; }
        public bool IsCheckoutChangeset { get; set; }
        public bool IsRelevant { get; set; }
        // what the changeset is to the merge a merge explanation draws
        public ContributorRole ContributorRole { get; set; }
        // the view's virtual shape drawing the link to the parent
        public object ParentLinkVisual { get; set; }
    }

    public class BranchDrawInfo : CaptionedObjectDrawInfo
    {
        public long Id { get; set; }
        public int Row { get; set; }
        public ChangesetDrawInfo InitChangeset { get; set; }
        public ChangesetDrawInfo EndChangeset { get; set; }
        // the changeset the branch starts from, on its parent branch
        public ChangesetDrawInfo BaseChangeset { get; set; }
        public bool IsWorkspaceBranch { get; set; }
        public bool IsHidden { get; set; }

        public bool IsEmpty()
        {
            return InitChangeset == null;
        }
    }

    public class LabelDrawInfo : CaptionedObjectDrawInfo
    {
        public BrExLabel[] Labels { get; set; }
        public ChangesetDrawInfo Changeset { get; set; }
    }

    public class MergeInterval
    {
        public ChangesetDrawInfo InitialChangeset { get; set; }
        public ChangesetDrawInfo FinalChangeset { get; set; }
    }

    public class LinkDrawInfo : ObjectDrawInfo
    {
        public MergeType MergeType { get; set; }
        public bool Pending { get; set; }
        public MergeInterval MergeInterval { get; set; }
        public ChangesetDrawInfo SourceChangeset { get; set; }
        public ChangesetDrawInfo DestinationChangeset { get; set; }
    }

    public class ColumnDrawInfo : CaptionedObjectDrawInfo
    {
        public int TotalColumns { get; set; }
    }

    public class BrExObject
    {
        public long Id { get; set; }
        public long ObjectId { get; set; }
        public Guid Guid { get; set; }
        public SEID Owner { get; set; }
        public DateTime TimeStamp { get; set; }
        public RepositoryInfo SourceRepInfo { get; set; }
    }

    public class BrExChangeset : BrExObject
    {
        public long BranchId { get; set; }
        // changeset number of the parent, -1 for the first changeset
        public long ParentId { get; set; }
    }

    public class BrExBranch : BrExObject
    {
        // short name: the last part of the full name
        public string Name { get; set; }
        public string FullName { get; set; }
        public long ParentBranchId { get; set; }
        public long BaseChangesetId { get; set; }
        public bool IsHidden { get; set; }
    }

    public class BrExLabel : BrExObject
    {
        public string Name { get; set; }
        public long ChangesetId { get; set; }
    }

    public class BrExMergeLink
    {
        public long SourceChangesetId { get; set; }
        public long DestinationChangesetId { get; set; }
        public MergeType MergeType { get; set; }
        public bool Pending { get; set; }
    }
}
