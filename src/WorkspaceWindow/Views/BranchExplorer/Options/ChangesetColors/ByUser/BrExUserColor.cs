/*
 * Holds one user's colour entry for the Branch Explorer, keyed by SEID data, and creates new
 * entries whose colour comes from the theme's avatar brush for that data.
 */
using System;
using Avalonia;
using Avalonia.Media;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ChangesetColors.ByUser
{
    internal class BrExUserColor
    {
        public Guid Id;
        public string SeidData;
        public string OtherNickName;
        public Color Color;

        public static BrExUserColor CreateFromSEIDData(string seidData)
        {
            BrExUserColor result = new BrExUserColor();
            // Each call produces a fresh Id, so two entries made from the same SEID data stay
            // distinct.
            result.Id = Guid.NewGuid();
            result.SeidData = seidData;
            result.OtherNickName = string.Empty;
            result.Color = GetColorFromUserName(seidData);

            return result;
        }

        static Color GetColorFromUserName(string userName)
        {
            IBrush avatarBrush = ThemeBrushes.GetAvatarBrush(userName);

            if (avatarBrush is SolidColorBrush avatarBrushMap)
                return avatarBrushMap.Color;

            // Only a SolidColorBrush carries a single Color, so any other brush type falls back to
            // red.
            return Colors.Red;
        }
    }
}
