// Stand-in for the client library's branch explorer layout: the draw infos of one diagram.
using System.Collections.Generic;

namespace Codice.Client.BaseCommands.BranchExplorer.Layout
{
    public class BrExLayout
    {
        public List<ChangesetDrawInfo> ChangesetDraws { get; } = new List<ChangesetDrawInfo>();
        public List<BranchDrawInfo> BranchDraws { get; } = new List<BranchDrawInfo>();
        public List<LabelDrawInfo> LabelDraws { get; } = new List<LabelDrawInfo>();
        public List<ColumnDrawInfo> ColumnDraws { get; } = new List<ColumnDrawInfo>();
        public List<LinkDrawInfo> MergeLinkDraws { get; } = new List<LinkDrawInfo>();

        public int Width { get; set; }
        public int Height { get; set; }
    }
}
