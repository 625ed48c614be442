/*
 * Indexes virtual shapes by the Guid keys VirtualShapeKey derives for them, so a shape can be
 * matched to an indexed counterpart with a shared key. The constructor fills the index once.
 * Contains and GetShape then derive the probe shape's keys and look them up in order.
 */
using System;
using System.Collections.Generic;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    internal class IndexedVirtualShapes
    {
        internal IndexedVirtualShapes(IEnumerable<VirtualShape> virtualShapes)
        {
            CreateIndex(virtualShapes);
        }

        internal bool Contains(VirtualShape shape)
        {
            if (shape == null)
                return false;

            List<Guid> keysToSearch = VirtualShapeKey.GetKeys(shape);

            if (keysToSearch == null)
                return false;

            return ContainsKey(keysToSearch);
        }

        internal VirtualShape GetShape(VirtualShape shape)
        {
            if (shape == null)
                return null;

            List<Guid> keysToSearch = VirtualShapeKey.GetKeys(shape);

            if (keysToSearch == null)
                return null;

            if (TryGetShape(keysToSearch, out VirtualShape result))
                return result;

            return null;
        }

        /// <summary>
        /// Counts keys rather than shapes, which still tells an empty index from a non-empty one.
        /// </summary>
        internal bool HasShapes()
        {
            return mIndexedShapes.Count > 0;
        }

        /// <summary>
        /// Each key maps to its shape, so a label shape with several keys is reachable through any
        /// of them. When two shapes share a key, the later one replaces the earlier.
        /// </summary>
        void CreateIndex(IEnumerable<VirtualShape> virtualShapes)
        {
            foreach (VirtualShape shape in virtualShapes)
            {
                foreach (Guid guid in VirtualShapeKey.GetKeys(shape))
                    mIndexedShapes[guid] = shape;
            }
        }

        /// <summary>
        /// Returns the shape for the first non-empty key found in the index; Guid.Empty keys are
        /// skipped even if they were indexed.
        /// </summary>
        bool TryGetShape(List<Guid> keys, out VirtualShape result)
        {
            result = null;

            foreach(Guid guid in keys)
            {
                if ((guid == Guid.Empty) || (!mIndexedShapes.TryGetValue(guid, out result)))
                    continue;

                return true;
            }

            return false;
        }

        bool ContainsKey(List<Guid> keys)
        {
            foreach (Guid guid in keys)
            {
                if ((guid == Guid.Empty) || !mIndexedShapes.ContainsKey(guid))
                    continue;

                return true;
            }

            return false;
        }

        Dictionary<Guid, VirtualShape> mIndexedShapes = new Dictionary<Guid, VirtualShape>();
    }
}
