/*
 * Supplies the brushes, taken mostly from the theme, for drawing Branch Explorer changesets,
 * branches, merge links and labels. Changeset fill and branch background brushes come from
 * arbitrary colors, so each is cached per color in a static dictionary that lives for the process
 * and is shared by every caller. The remaining methods map an element's state (expanded, selected,
 * merge kind) to a named theme brush, looked up on each call.
 */
using System.Collections.Generic;

using Avalonia.Media;

using Codice.CM.Common;

using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Colors
{
    internal static class BrExBrushes
    {
        /// <summary>
        /// Changeset brushes: fill colors are cached, caption colors come from the theme.
        /// </summary>
        internal static class Changeset
        {
            /// <summary>
            /// Returns the cached brush for this color, creating and storing one on first request.
            /// Repeated draws with the same color therefore reuse one SolidColorBrush instead of
            /// allocating per frame.
            /// </summary>
            internal static IBrush GetFillBrush(Color color)
            {
                IBrush result;

                if (mFillBrushes.TryGetValue(color, out result))
                    return result;

                result = new SolidColorBrush(color);
                mFillBrushes.Add(color, result);
                return result;
            }

            internal static IBrush GetCaptionBackgroundBrush()
            {
                return ThemeBrushes.GetBrush(ThemeBrushes.Name.BrExOptionsBackground);
            }

            /// <summary>
            /// Expanded changesets reuse the selected-text brush for their caption, so they are
            /// emphasized the same way as selected items.
            /// </summary>
            public static IBrush GetCaptionForegroundBrush(bool isExpanded)
            {
                if (isExpanded)
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ChangesetText_Selected);

                return ThemeBrushes.GetBrush(ThemeBrushes.Name.ChangesetText);
            }

            /// <summary>
            /// Cache keyed by Color value. Entries are never removed, so it grows by one entry per
            /// distinct color requested.
            /// </summary>
            static Dictionary<Color, IBrush> mFillBrushes = new();
        }

        internal static class Branch
        {
            /// <summary>
            /// Same caching pattern as the changeset fill brush, but with its own dictionary, so a
            /// color used for both gets two separate brush instances.
            /// </summary>
            internal static IBrush GetBackgroundBrush(Color color)
            {
                IBrush result;

                if (mBackgroundBrushes.TryGetValue(color, out result))
                    return result;

                result = new SolidColorBrush(color);
                mBackgroundBrushes.Add(color, result);
                return result;
            }

            /// <summary>
            /// Branch captions always use the selected-text brush, while descriptions use the
            /// normal text brush.
            /// </summary>
            internal static IBrush GetCaptionForegrounBrush()
            {
                return ThemeBrushes.GetBrush(ThemeBrushes.Name.ChangesetText_Selected);
            }

            internal static IBrush GetDescriptionForegroundBrush()
            {
                return ThemeBrushes.GetBrush(ThemeBrushes.Name.ChangesetText);
            }

            internal static IBrush GetCaptionBackgroundBrush()
            {
                return ThemeBrushes.GetBrush(ThemeBrushes.Name.BrExOptionsBackground_Low);
            }

            static Dictionary<Color, IBrush> mBackgroundBrushes = new();
        }

        internal static class MergeLink
        {
            /// <summary>
            /// Picks the link brush by merge kind, with a separate brush for the selected state.
            /// Interval variants share their base kind's brush. Any other MergeType returns null,
            /// so callers must handle a missing brush.
            /// </summary>
            internal static IBrush GetBrushForMergeType(MergeType mergeType, bool isSelected)
            {
                switch (mergeType)
                {
                    case MergeType.Merge:
                        return isSelected ?
                            ThemeBrushes.GetBrush(ThemeBrushes.Name.MergeLink_IsSelected_Merge) :
                            ThemeBrushes.GetBrush(ThemeBrushes.Name.MergeLink_Merge);
                    case MergeType.CherryPick:
                    case MergeType.IntervalCherryPick:
                        return isSelected ?
                            ThemeBrushes.GetBrush(ThemeBrushes.Name.MergeLink_IsSelected_CherryPick) :
                            ThemeBrushes.GetBrush(ThemeBrushes.Name.MergeLink_CherryPick);
                    case MergeType.SubtractiveCherryPick:
                    case MergeType.SubtractiveIntervalCherryPick:
                        return isSelected ?
                            ThemeBrushes.GetBrush(ThemeBrushes.Name.MergeLink_IsSelected_Subtractive) :
                            ThemeBrushes.GetBrush(ThemeBrushes.Name.MergeLink_Subtractive);
                }

                return null;
            }
        }

        internal static class Label
        {
            /// <summary>
            /// Same selected/normal text switch as changeset captions, keyed on selection.
            /// </summary>
            internal static IBrush GetCaptionForegroundBrush(bool isSelected)
            {
                if (isSelected)
                    return ThemeBrushes.GetBrush(ThemeBrushes.Name.ChangesetText_Selected);

                return ThemeBrushes.GetBrush(ThemeBrushes.Name.ChangesetText);
            }

            internal static IBrush GetCaptionBackgroundBrush()
            {
                return ThemeBrushes.GetBrush(ThemeBrushes.Name.BrExOptionsBackground);
            }
        }
    }
}
