/*
 * Derives the Guid keys that identify a virtual shape and compares shapes by them. Changeset,
 * branch and merge-link shapes have one key, the Guid of their draw info. A label shape has one
 * key per label it draws. Any other shape type has no keys, and GetKeys returns null.
 */
using System;
using System.Collections.Generic;
using Codice.Client.BaseCommands.BranchExplorer;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    internal static class VirtualShapeKey
    {
        /// <summary>
        /// Two shapes count as the same when any key is shared, so label shapes drawing different
        /// label sets still match if one label is common. A null shape or a null key list gives
        /// false.
        /// </summary>
        internal static bool IsSameShape(VirtualShape shape1, VirtualShape shape2)
        {
            if (shape1 == null || shape2 == null)
                return false;

            return ContainsKey(GetKeys(shape1), GetKeys(shape2));
        }

        internal static List<Guid> GetKeys(VirtualShape shape)
        {
            ObjectDrawInfo drawInfo = shape.DrawInfo;

            switch (shape.ShapeType)
            {
                case ShapeType.Changeset:
                    return new List<Guid>() { GetObjectKey(drawInfo) };
                case ShapeType.Branch:
                    return new List<Guid>() { GetObjectKey(drawInfo) };
                case ShapeType.Label:
                    // The cast requires label shapes to carry a LabelDrawInfo.
                    return GetLabelKeys((LabelDrawInfo)drawInfo);
                case ShapeType.MergeLink:
                    return new List<Guid>() { GetObjectKey(drawInfo) };
            }

            return null;
        }

        static bool ContainsKey(List<Guid> keys1, List<Guid> keys2)
        {
            if (keys1 == null)
                return false;

            if (keys2 == null)
                return false;

            // Compares every pair, so the cost grows with the product of the two key counts.
            foreach (Guid key1 in keys1)
            {
                foreach (Guid key2 in keys2)
                {
                    if (key1 == key2)
                        return true;
                }
            }

            return false;
        }

        static Guid GetObjectKey(ObjectDrawInfo objectDrawInfo)
        {
            return objectDrawInfo.Guid;
        }

        static List<Guid> GetLabelKeys(LabelDrawInfo labelDrawInfo)
        {
            List<Guid> guids = new List<Guid>();

            foreach (BrExLabel label in labelDrawInfo.Labels)
                guids.Add(label.Guid);

            return guids;
        }
    }
}
