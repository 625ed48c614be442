// Stands in for the semantic engine's three-way merge: declarations of base, source and destination paired, each side's changes applied to the base tree, and conflicts raised per declaration where both sides touched the same one in ways that can't be combined.
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Codice.Tree;

namespace Codice.CM.SemanticMerge
{
    public enum Contributor
    {
        Base,
        Source,
        Destination
    }

    public enum ResolveConflictAction
    {
        KeepSource,
        KeepDestination,
        KeepBase
    }

    public abstract class Conflict
    {
        public Declaration Base;
        public Declaration Src;
        public Declaration Dst;
        /// <summary>Null while unresolved.</summary>
        public ResolveConflictAction? Resolution;

        public bool IsResolved { get { return Resolution.HasValue; } }

        public Declaration Declaration { get { return Base ?? Dst ?? Src; } }

        public abstract string Kind { get; }

        public override string ToString()
        {
            return string.Format("{0} {1}", Kind, Declaration.Key);
        }
    }

    public class ChangedChangedConflict : Conflict
    {
        public override string Kind { get { return "changed/changed"; } }
    }

    public class DeletedChangedConflict : Conflict
    {
        public override string Kind { get { return Src == null ? "deleted/changed" : "changed/deleted"; } }
    }

    public class MovedMovedConflict : Conflict
    {
        public override string Kind { get { return "moved/moved"; } }
    }

    public class AddedAddedConflict : Conflict
    {
        public override string Kind { get { return "added/added"; } }
    }

    public class SemanticMerger
    {
        public List<Conflict> Conflicts { get { return mConflicts; } }

        public int UnresolvedConflictsCount { get { return mConflicts.Count(c => !c.IsResolved); } }

        public SemanticDiffInfo SrcDifferences { get; private set; }
        public SemanticDiffInfo DstDifferences { get; private set; }

        public SemanticMerger(
            Declaration baseRoot,
            Declaration srcRoot,
            Declaration dstRoot,
            ThreeWayMergeExecutor threeWayMergeExecutor,
            TwoWayMergeExecutor twoWayMergeExecutor)
        {
            mThreeWayMergeExecutor = threeWayMergeExecutor;
            mTwoWayMergeExecutor = twoWayMergeExecutor;

            mBase = baseRoot;
            mSrc = srcRoot;
            mDst = dstRoot;

            SrcDifferences = SemanticDiff.Calculate(baseRoot, srcRoot);
            DstDifferences = SemanticDiff.Calculate(baseRoot, dstRoot);

            mSrcMap = DeclarationMatcher.Match(baseRoot, srcRoot);
            mDstMap = DeclarationMatcher.Match(baseRoot, dstRoot);
            mSrcToBase = mSrcMap.ToDictionary(p => p.Value, p => p.Key);
            mDstToBase = mDstMap.ToDictionary(p => p.Value, p => p.Key);

            BuildIdentities();
            FindConflicts();
        }

        /// <summary>
        /// The merged file; unresolved conflicts keep the destination.
        /// </summary>
        public string GetResult()
        {
            StringBuilder result = new StringBuilder();
            Render(mIdentities[mBase], result);
            return result.ToString();
        }

        void BuildIdentities()
        {
            foreach (Declaration b in new[] { mBase }.Concat(mBase.GetDescendants()))
            {
                Identity identity = new Identity { Base = b };
                mSrcMap.TryGetValue(b, out identity.Src);
                mDstMap.TryGetValue(b, out identity.Dst);
                mIdentities[b] = identity;
            }

            foreach (Declaration s in mSrc.GetDescendants().Where(s => !mSrcToBase.ContainsKey(s)))
                mIdentities[s] = new Identity { Src = s };

            foreach (Declaration d in mDst.GetDescendants().Where(d => !mDstToBase.ContainsKey(d)))
            {
                // The same declaration added on both sides under the same container is one.
                Identity twin = mIdentities.Values.FirstOrDefault(i =>
                    i.Base == null && i.Dst == null && i.Src.Key == d.Key &&
                    GetIdentity(i.Src.Parent, Contributor.Source) == GetIdentity(d.Parent, Contributor.Destination));

                if (twin != null)
                {
                    twin.Dst = d;
                    mIdentities[d] = twin;
                    continue;
                }

                mIdentities[d] = new Identity { Dst = d };
            }
        }

        void FindConflicts()
        {
            foreach (Identity identity in mIdentities.Values.Distinct())
            {
                Declaration b = identity.Base, s = identity.Src, d = identity.Dst;

                if (b == null)
                {
                    if (s != null && d != null && !TextNormalizer.AreEqual(s.GetText(), d.GetText()))
                    {
                        if (s.Children.Count == 0 && d.Children.Count == 0 &&
                            mTwoWayMergeExecutor.TryMerge(s.GetText(), d.GetText(), out string merged))
                            identity.MergedHeader = merged;
                        else
                            identity.Conflict = Add(new AddedAddedConflict { Src = s, Dst = d });
                    }
                    continue;
                }

                if (b.Parent != null && (s == null) != (d == null))
                {
                    // Deleted together with its container: the container's conflict covers it.
                    if (!(s == null ? mSrcMap : mDstMap).ContainsKey(b.Parent))
                        continue;

                    Declaration kept = s ?? d;
                    if (!TextNormalizer.AreEqual(b.GetText(), kept.GetText()) ||
                        GetParentIdentity(kept, s != null ? Contributor.Source : Contributor.Destination) !=
                            mIdentities[b.Parent])
                        identity.Conflict = Add(new DeletedChangedConflict { Base = b, Src = s, Dst = d });
                    continue;
                }

                if (s == null)
                    continue;

                if (b.Parent != null)
                {
                    Identity baseParent = mIdentities[b.Parent];
                    Identity srcParent = GetParentIdentity(s, Contributor.Source);
                    Identity dstParent = GetParentIdentity(d, Contributor.Destination);

                    if (srcParent != dstParent && srcParent != baseParent && dstParent != baseParent)
                        identity.MoveConflict = Add(new MovedMovedConflict { Base = b, Src = s, Dst = d });
                }

                if (!TryMergeOwnText(identity))
                    identity.Conflict = Add(new ChangedChangedConflict { Base = b, Src = s, Dst = d });
            }
        }

        Conflict Add(Conflict conflict)
        {
            mConflicts.Add(conflict);
            return conflict;
        }

        bool TryMergeOwnText(Identity identity)
        {
            string header, footer;
            if (!TryMerge(identity.Base.HeaderLines, identity.Src.HeaderLines, identity.Dst.HeaderLines, out header) ||
                !TryMerge(identity.Base.FooterLines, identity.Src.FooterLines, identity.Dst.FooterLines, out footer))
                return false;

            identity.MergedHeader = header;
            identity.MergedFooter = footer;
            return true;
        }

        bool TryMerge(List<string> b, List<string> s, List<string> d, out string result)
        {
            string baseText = string.Concat(b), srcText = string.Concat(s), dstText = string.Concat(d);

            if (TextNormalizer.AreEqual(baseText, srcText))
            {
                result = dstText;
                return true;
            }

            if (TextNormalizer.AreEqual(baseText, dstText) || TextNormalizer.AreEqual(srcText, dstText))
            {
                result = srcText;
                return true;
            }

            return mThreeWayMergeExecutor.TryMerge(baseText, srcText, dstText, out result);
        }

        Identity GetIdentity(Declaration declaration, Contributor contributor)
        {
            if (declaration == null)
                return null;

            Dictionary<Declaration, Declaration> toBase =
                contributor == Contributor.Source ? mSrcToBase : mDstToBase;

            if (toBase.TryGetValue(declaration, out Declaration b))
                return mIdentities[b];

            mIdentities.TryGetValue(declaration, out Identity result);
            return result;
        }

        Identity GetParentIdentity(Declaration declaration, Contributor contributor)
        {
            return GetIdentity(declaration.Parent, contributor);
        }

        /// <summary>
        /// Where the declaration goes in the result, as the container's identity; null when it's
        /// left out.
        /// </summary>
        Identity GetResultParent(Identity identity)
        {
            Declaration b = identity.Base, s = identity.Src, d = identity.Dst;

            if (b == null)
            {
                if (s != null && d != null && identity.Conflict != null &&
                    identity.Conflict.Resolution == ResolveConflictAction.KeepSource)
                    return GetParentIdentity(s, Contributor.Source);

                return d != null ?
                    GetParentIdentity(d, Contributor.Destination) :
                    GetParentIdentity(s, Contributor.Source);
            }

            if (b == mBase)
                return null;

            if (s == null || d == null)
            {
                if (identity.Conflict == null)
                {
                    // Kept or dropped along with its container.
                    Declaration kept = s ?? d;
                    if (kept == null || (s == null ? mSrcMap : mDstMap).ContainsKey(b.Parent))
                        return null;
                    return GetParentIdentity(kept, s != null ? Contributor.Source : Contributor.Destination);
                }

                ResolveConflictAction action = identity.Conflict.Resolution ?? ResolveConflictAction.KeepDestination;

                if (action == ResolveConflictAction.KeepBase)
                    return mIdentities[b.Parent];
                if (action == ResolveConflictAction.KeepSource)
                    return s == null ? null : GetParentIdentity(s, Contributor.Source);
                return d == null ? null : GetParentIdentity(d, Contributor.Destination);
            }

            Identity baseParent = mIdentities[b.Parent];
            Identity srcParent = GetParentIdentity(s, Contributor.Source);
            Identity dstParent = GetParentIdentity(d, Contributor.Destination);

            if (identity.MoveConflict != null)
            {
                switch (identity.MoveConflict.Resolution)
                {
                    case ResolveConflictAction.KeepSource: return srcParent;
                    case ResolveConflictAction.KeepBase: return baseParent;
                    default: return dstParent;
                }
            }

            return srcParent != baseParent ? srcParent : dstParent;
        }

        void Render(Identity identity, StringBuilder result)
        {
            Declaration own = GetOwnTextSource(identity, out string header, out string footer);

            result.Append(header ?? string.Concat(own.HeaderLines));

            foreach (Identity child in GetResultChildren(identity))
                Render(child, result);

            result.Append(footer ?? string.Concat(own.FooterLines));
        }

        Declaration GetOwnTextSource(Identity identity, out string header, out string footer)
        {
            header = null;
            footer = null;

            ResolveConflictAction? action = identity.Conflict?.Resolution;

            if (identity.Conflict is ChangedChangedConflict || identity.Conflict is AddedAddedConflict)
            {
                if (action == ResolveConflictAction.KeepSource)
                    return identity.Src;
                if (action == ResolveConflictAction.KeepBase && identity.Base != null)
                    return identity.Base;
                return identity.Dst;
            }

            if (identity.Base == null && identity.MergedHeader != null)
            {
                header = identity.MergedHeader;
                footer = string.Empty;
            }

            if (identity.Base == null || identity.Src == null || identity.Dst == null)
                return identity.Dst ?? identity.Src ?? identity.Base;

            header = identity.MergedHeader;
            footer = identity.MergedFooter;
            return identity.Dst;
        }

        List<Identity> GetResultChildren(Identity parent)
        {
            List<Identity> children = mIdentities.Values.Distinct()
                .Where(i => i != parent && GetResultParent(i) == parent).ToList();

            List<Identity> result = new List<Identity>();

            if (parent.Dst != null)
                foreach (Declaration d in parent.Dst.Children)
                {
                    Identity child = GetIdentity(d, Contributor.Destination);
                    if (children.Contains(child) && !result.Contains(child))
                        result.Add(child);
                }

            if (parent.Src != null)
            {
                int position = 0;
                foreach (Declaration s in parent.Src.Children)
                {
                    Identity child = GetIdentity(s, Contributor.Source);
                    int index = result.IndexOf(child);
                    if (index >= 0)
                    {
                        position = index + 1;
                        continue;
                    }
                    if (!children.Contains(child))
                        continue;
                    result.Insert(position++, child);
                }
            }

            if (parent.Base != null)
                foreach (Declaration b in parent.Base.Children)
                {
                    Identity child = mIdentities[b];
                    if (children.Contains(child) && !result.Contains(child))
                        result.Add(child);
                }

            return result;
        }

        class Identity
        {
            internal Declaration Base;
            internal Declaration Src;
            internal Declaration Dst;
            internal Conflict Conflict;
            internal Conflict MoveConflict;
            internal string MergedHeader;
            internal string MergedFooter;
        }

        readonly ThreeWayMergeExecutor mThreeWayMergeExecutor;
        readonly TwoWayMergeExecutor mTwoWayMergeExecutor;
        readonly Declaration mBase;
        readonly Declaration mSrc;
        readonly Declaration mDst;
        readonly Dictionary<Declaration, Declaration> mSrcMap;
        readonly Dictionary<Declaration, Declaration> mDstMap;
        readonly Dictionary<Declaration, Declaration> mSrcToBase;
        readonly Dictionary<Declaration, Declaration> mDstToBase;
        readonly Dictionary<Declaration, Identity> mIdentities = new Dictionary<Declaration, Identity>();
        readonly List<Conflict> mConflicts = new List<Conflict>();
    }
}
