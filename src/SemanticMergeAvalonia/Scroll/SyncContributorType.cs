/*
 * Picks one of three contributors to sync: Src, Base or Dst.
 */
namespace SemanticMergeAvalonia.Scroll
{
    enum SyncContributorType
    {
        Src,
        Base,
        Dst
    }
}
