// Stands in for the merge library's merge regions: a stretch of the result, taken from one side or in conflict.
using System.Collections.Generic;

namespace Codice.CM.Client.Differences.Merge
{
    public class MergeChunk
    {
        public enum ChunkType
        {
            Unchanged,
            ChangedInSource,
            ChangedInDestination,
            ChangedInBoth,
            Conflict
        }

        public ChunkType Type { get; private set; }
        public bool IsConflict { get { return Type == ChunkType.Conflict; } }

        public IList<string> BaseLines { get; private set; }
        public IList<string> SourceLines { get; private set; }
        public IList<string> DestinationLines { get; private set; }

        /// <summary>
        /// The lines the merge takes by itself; a conflict has none until it is resolved.
        /// </summary>
        public IList<string> AutomaticLines
        {
            get
            {
                switch (Type)
                {
                    case ChunkType.Unchanged:
                        return BaseLines;
                    case ChunkType.ChangedInSource:
                        return SourceLines;
                    case ChunkType.Conflict:
                        return null;
                    default:
                        return DestinationLines;
                }
            }
        }

        public MergeChunk(
            ChunkType type,
            IList<string> baseLines,
            IList<string> sourceLines,
            IList<string> destinationLines)
        {
            Type = type;
            BaseLines = baseLines;
            SourceLines = sourceLines;
            DestinationLines = destinationLines;
        }
    }
}
