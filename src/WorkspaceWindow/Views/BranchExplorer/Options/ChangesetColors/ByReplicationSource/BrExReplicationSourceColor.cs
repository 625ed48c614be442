/*
 * Holds one replication source's display settings for changeset coloring: its repository spec, an
 * alias, whether it is shown and its color. FromRepSpec builds a visible default entry with the
 * localized local alias and a color taken from the theme's avatar brush for the spec's string
 * form.
 */
using Avalonia.Media;

using PlasticGui;

using AppUiFramework.Theme;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByReplicationSource
{
    internal class BrExReplicationSourceColor
    {
        internal RepositorySpec RepSpec { get; private set; }
        internal bool IsVisible { get; set; }
        internal Color Color { get; set; }

        internal string Alias { get; private set; }

        internal BrExReplicationSourceColor(
            RepositorySpec repSpec,
            string alias,
            bool isVisible,
            Color color)
        {
            RepSpec = repSpec;
            Alias = alias;
            IsVisible = isVisible;
            Color = color;
        }

        internal static BrExReplicationSourceColor FromRepSpec(RepositorySpec repSpec)
        {
            return new BrExReplicationSourceColor(
                repSpec,
                PlasticLocalization.GetString(PlasticLocalization.Name.ReplicationSourceLocal),
                true,
                GetColorFromRepSpec(repSpec));
        }

        /// <summary>
        /// Falls back to red when the avatar brush is not a SolidColorBrush, because only a solid
        /// brush has a single Color to return.
        /// </summary>
        static Color GetColorFromRepSpec(RepositorySpec repSpec)
        {
            IBrush brush = ThemeBrushes.GetAvatarBrush(repSpec.ToString());

            if (brush is SolidColorBrush solidColorBrush)
                return solidColorBrush.Color;

            return Colors.Red;
        }
    }
}
