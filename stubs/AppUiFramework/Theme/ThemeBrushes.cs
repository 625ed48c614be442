// Stands in for the UI framework's named theme brushes, with a light and a dark colour for each.
using System;

using Avalonia.Media;

namespace AppUiFramework.Theme
{
    public static class ThemeBrushes
    {
        public enum Name
        {
            Accent,
            AccentButtonForeground,
            AppBackground,
            ApplicationBackgroundError,
            ApplicationBackgroundPrimary,
            ApplicationBackgroundSecondary,
            ApplicationBackgroundYellow,
            ApprovedReviewForeground,
            AuthorLabel,
            AvatarCommentAuthorBorder,
            Background,
            BackgroundColor,
            BackgroundInfoState,
            BackgroundPrimary1,
            BackgroundPrimary2,
            BackgroundTertiary,
            BadgeError,
            BadgeMerge,
            BadgeRevisionCreated,
            BadgeRevisionReplaced,
            Base,
            BaseDetailsCaption,
            BaseElementsAccentColor,
            BaseToolTipBackgroundBrush,
            BaseToolTipBackgroundBrushForDescription,
            Border,
            BorderColor,
            BorderDefault,
            BorderHover,
            BorderPrimary,
            BrExOptionsBackground,
            BrExOptionsBackground_Low,
            BranchBackground,
            BranchCaptionAddition,
            BranchCaptionForeground,
            BranchExplorerBranchHomeLine,
            BranchExplorerLabelLine,
            BranchView_BorderSelectedNode,
            Branches_SemiExpanded_BackgroundSelectedNode,
            BrushTextSecondary,
            ButtonBorder,
            ButtonDangerBorder,
            CanvasBackground,
            ChangesetParentLine,
            ChangesetText,
            ChangesetText_Selected,
            CodeReviewBorderColor,
            CodeReviewTagBackground,
            CodeReviewTagDiscardedBackground,
            CommentsBackgroundFocused,
            CommentsBackgroundNotFocused,
            CommentsBorderFocused,
            CommentsBorderHover,
            CommentsBorderInterrupt,
            CommentsBorderNormal,
            CommitStatusInProgress,
            CommitStatusSuccess,
            ContextPanelBackground,
            Contrast,
            ControlBackground,
            ConversationBackground,
            ConversationDetailsPanelBorder,
            ConversationReviewApprovedIcon,
            ConversationReviewFixesRequestedIcon,
            ConversationReviewRejectedIcon,
            DarkErrorText,
            DarkInfoIcon,
            DarkSuccessIcon,
            DataGridAlternatingRow,
            DataGridHeader,
            DescriptionTextForeground,
            Details,
            Dialog,
            DialogBg,
            DialogDisabled,
            DialogDisabledLabel,
            DialogForeground,
            DialogShadow,
            DialogText,
            DimmedText,
            Disabled,
            DisabledIcon,
            DotNotificationFill,
            Enabled,
            EntireBranchReviewBackground,
            Error,
            ErrorForeground,
            ErrorText,
            ExpandDownMouseOver,
            ExpandDownPressed,
            FadedText,
            FillSecondaryColor,
            FlatButtonDownFg,
            FlatButtonHoverFg,
            FontPrimary,
            FontSecondary,
            Foreground,
            Foreground55,
            ForegroundAlert,
            ForegroundBright,
            ForegroundError,
            ForegroundInformation,
            ForegroundInverted,
            ForegroundLink,
            ForegroundQuiet,
            ForegroundSuccess,
            ForegroundWarning,
            ForesightManager,
            GrayColor,
            GrayMedium,
            GrayTextOrIconTint,
            GridBackground,
            Highlight,
            HighlightText,
            HyperLinkLabelDefault,
            Icon,
            IconAccent,
            IconHighlighted,
            IconPrimary,
            IconSuccess,
            IndentedAreaBackground,
            Info,
            InfoAreaBackground,
            InfoLabelGrey,
            LabelPrimary,
            LabelSecondary,
            Link,
            LinkButtonForeground,
            ListRowIconIdentifierBranch,
            ListViewAlternatingRow,
            LowEmphasisForeground,
            LowPriority,
            MainWindowForeground,
            MergeLink_CherryPick,
            MergeLink_IsSelected_CherryPick,
            MergeLink_IsSelected_Merge,
            MergeLink_IsSelected_Subtractive,
            MergeLink_Merge,
            MergeLink_Subtractive,
            MergeSummaryConflict,
            MergeSummaryNoConflict,
            MessageTextBrush,
            Monochrome,
            Neutral03,
            Neutral06,
            NodeDetails,
            NormalFill,
            NotificationAlertBorder,
            NotificationAlertFill,
            NotificationAlertIcon,
            NotificationBannerIcon,
            NotificationInfoBorder,
            NotificationInfoFill,
            NotificationInfoIcon,
            NotificationPanelBg,
            NotificationSuccessBorder,
            NotificationWarningBorder,
            Ok,
            OuterGlow,
            OuterGlowLighter,
            OverlaysAndSeparatorsCommentBorder,
            PanelBorder,
            PanelBorderBrush,
            PendingChangesBackground,
            PendingChangesBackgroundBorder,
            PendingCommentsForegroundOnCodeReview,
            PlasticBlue,
            Primary,
            PrimaryBgr,
            PrimaryButtonIcon,
            PrimaryColor600,
            RecentCommentsPanelBg,
            ReviewRequestedBackground,
            SceneBackground,
            Secondary,
            SecondaryBgr,
            SecondaryText,
            Separator,
            SeparatorBorder,
            SidebarBackground,
            SidebarSubItemBubbleBackground,
            SidebarSubItemBubbleSelectedBackground,
            SidebarSubItemBubbleTextForeground,
            SmallIconDarkBlue,
            SmallIconGreen,
            SmallIconRed,
            Status_Success,
            TableContentBrush,
            TaskItemBorder,
            Text,
            TextBoxActiveFg,
            TextBoxBackground,
            TextBoxBorder,
            TextColor,
            TextEditBackground,
            TextLabelForeground,
            TextPrimary,
            TextSecondary,
            Text_Disabled,
            ThemeColor1,
            ThemeColor2,
            ThemeColor4,
            ToolbarIcons,
            Tooltip,
            TooltipBackground,
            TooltipBorder,
            TopBarBackground,
            TopBarSelectedBackground,
            TopbarIconFill,
            Transparent,
            TreeDataGridSelectedCell,
            TreeViewBackground,
            ValidationErrorText,
            ViewBackground,
            ViewToolbarBackgroundBrush,
            Warn,
            WarningForeground,
            WhiteTransparent,
            WindowForeground,
            WindowLightForeground,
            WindowSectionListSeparator,
        }

        public static IBrush GetBrush(Name name)
        {
            return new SolidColorBrush(GetColor(name));
        }

        public static Color GetBrushColor(Name name)
        {
            return GetColor(name);
        }

        public static Color GetBrushColor(IBrush brush)
        {
            ISolidColorBrush solid = brush as ISolidColorBrush;
            return solid == null ? Colors.Transparent : solid.Color;
        }

        /// <summary>
        /// A stable colour per name (user, repository), so the same key always gets the same avatar.
        /// </summary>
        public static IBrush GetAvatarBrush(string key)
        {
            int hash = 17;
            foreach (char c in key ?? string.Empty)
                hash = unchecked(hash * 31 + c);

            return new SolidColorBrush(HsvColor.ToRgb(Math.Abs(hash % 360), 0.55, 0.75));
        }

        static Color GetColor(Name name)
        {
            bool dark = AppTheme.CurrentTheme == AppTheme.Name.DarkTheme;
            string key = name.ToString();

            if (key == "Transparent")
                return Colors.Transparent;
            // The branch explorer draws the selection over a changeset's fill and the text of the
            // explain-merge captions over their fills, so these differ.
            if (key == "ChangesetText_Selected")
                return dark ? Color.Parse("#F0F0F0") : Color.Parse("#1E1E1E");
            if (key == "ThemeColor1")
                return dark ? Color.Parse("#2F6DB5") : Color.Parse("#4C9BE8");
            if (key == "ThemeColor2")
                return dark ? Color.Parse("#2E8B3E") : Color.Parse("#6CCB7A");
            if (key == "ThemeColor4")
                return dark ? Color.Parse("#A86B00") : Color.Parse("#F5B94B");
            if (key.StartsWith("WhiteTransparent"))
                return Color.FromArgb(0x40, 0xFF, 0xFF, 0xFF);
            if (Has(key, "Error", "Alert", "Danger", "Rejected", "Red", "Interrupt", "Subtractive"))
                return dark ? Color.Parse("#F47171") : Color.Parse("#D32F2F");
            if (Has(key, "Warn", "Yellow", "Conflict", "FixesRequested"))
                return dark ? Color.Parse("#F5B94B") : Color.Parse("#E08A00");
            if (Has(key, "Success", "Ok", "Approved", "Green", "NoConflict", "Merge"))
                return dark ? Color.Parse("#6CCB7A") : Color.Parse("#2E8B3E");
            if (Has(key, "Shadow", "Glow"))
                return Color.FromArgb(0x30, 0, 0, 0);
            if (Has(key, "Border", "Separator", "Line"))
                return dark ? Color.Parse("#4A4A4A") : Color.Parse("#D0D0D0");
            if (key == "Base" || key == "Neutral03" || key == "AuthorLabel" || Has(key, "Background", "Bg", "Bgr", "Fill", "Canvas", "Scene", "Panel", "Row", "Header", "Dialog", "Tooltip", "Area"))
                return dark ? Color.Parse("#2B2B2B") : Color.Parse("#F7F7F7");
            if (Has(key, "Link", "Accent", "Primary", "Blue", "Highlight", "Info", "Selected", "Theme"))
                return dark ? Color.Parse("#4FA3F7") : Color.Parse("#1F6FD1");
            if (Has(key, "Secondary", "Dimmed", "Faded", "Quiet", "Disabled", "Gray", "Grey", "Low", "Neutral"))
                return dark ? Color.Parse("#9A9A9A") : Color.Parse("#6E6E6E");

            return dark ? Color.Parse("#E6E6E6") : Color.Parse("#1E1E1E");
        }

        static bool Has(string key, params string[] parts)
        {
            foreach (string part in parts)
            {
                if (key.Contains(part))
                    return true;
            }

            return false;
        }
    }
}
