// Stands in for the UI framework's image catalogue; there is no art, so each image is a blank
// placeholder of the requested size drawn in code.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework
{
    public static class PlasticImages
    {
        public enum Name
        {
            ActionClose,
            ActionRefresh,
            ActionRefreshBlue,
            ArrowLeft,
            ArrowRight,
            Attributes,
            BoldCheck,
            BrExHome,
            BrExSettings,
            BrExZoomIn,
            BrExZoomOut,
            Branch,
            BranchExplorer,
            BranchIcon,
            BranchesExcluded,
            BtnCopyToClipboard,
            Bubble,
            ButtonCancel,
            ButtonClose,
            ButtonFind,
            ButtonHelpQuestion,
            ButtonRefresh,
            CancelIcon,
            CancelSearch,
            Changeset,
            Changesets,
            CheckTag,
            CheckinReview,
            Clock,
            CodeReview,
            CodeReviewApproved16,
            CodeReviewChanges,
            CodeReviewConversation,
            CodeReviewNotDecided16,
            CodeReviewRejected,
            CodeReviewRejected16,
            CodeReviewReload,
            CodeReviewReview,
            CodeReviewStatus,
            CodeReviews,
            Collapse,
            CollapseLeft,
            CollapseRight,
            ComboboxDropdown,
            ComboboxDropup,
            Commands,
            Comment,
            CommentSmall,
            CommentsEmptyStateView,
            CommentsForSelectedFileEmptyStateView,
            CommentsOutline,
            CommentsToShowEmptyStateView,
            Confirm,
            Conversation,
            ConversationStatusApproved,
            ConversationStatusChangesRequested,
            ConversationStatusRejected,
            CopyToClipboard,
            Csets16,
            DeleteRectangular,
            Destination,
            Edit,
            EmptyChangelist,
            EmptyStateQuestion,
            EmptyStateReviewers,
            ErrorMessage,
            ErrorSmall,
            Expand,
            Eye,
            FilledCircle24,
            FilterBuiltIn,
            FullCheck,
            GridRowDelete,
            HealthIcon,
            HealthIconWarn,
            Help,
            HelpContents,
            HideBranchIcon,
            IcoNotificationError,
            IcoTooltipCopy,
            IconCategoryConflictsDiffTree,
            IconCategoryDeletedItemsDiffTree,
            IconCategoryModifiedItemsDiffTree,
            IconCategoryMovedItemsDiffTree,
            IconCategoryNewItemsDiffTree,
            IconCategoryOtherDiffTree,
            IconCategoryXlinkDiffTree,
            IconCopy,
            IconCopyToClipboard,
            IconDelete,
            IconEditEnabled,
            IconGroup,
            IconHelp,
            IconHomeActive,
            IconManageAccounts,
            IconMenuTriggerVertical,
            IconMergeRequestConversation,
            IconReRequestReview,
            IconRefresh,
            IconReviewApproved,
            IconReviewRejected,
            IconReviewUndecided,
            IconToolbarReload,
            IconUpload32,
            IconWarning,
            IconWorkspace,
            ImageHelpModeOn,
            ImageNewMergeRequest,
            ImageRefreshGitRepository,
            ImportantNotification,
            Incoming,
            IncomingChangesAlert,
            IncomingChangesInfo,
            InformationCircleSmall,
            ItemCommentEmpty,
            ItemCommentsByChangeStatus,
            ItemCommentsForSelectedFileEmpty,
            Label,
            Label16,
            Labels,
            LeftArrow,
            Link,
            LinkExternal,
            LupaButtonNormal,
            Merge,
            MergeHasConflicts,
            MergeLinkDelete,
            MergeOutdated,
            MergeRequest,
            MergeRequestClosedIcon,
            MergeRequestIcon,
            MergeRequestMergedIcon,
            MergeRequestNeedsRework,
            MergeRequestNewCommentIcon,
            MergeRequestOpenIcon,
            MergeRequestReviewed,
            MergeRequestUnderReview,
            MergeStatusApproved,
            MergeStatusPendingReanalysis,
            NewVersionIcon,
            NoChanges,
            NoReviewersYet,
            None,
            NotificationBell,
            NotificationsIcon,
            OfflineFile,
            OnboardingCloud,
            OpenInBrowser,
            OpenLink,
            Origin,
            Outgoing,
            Pencil16,
            PendingChanges,
            PendingChangesEmptyState,
            PlaceholderOffline,
            PlaceholderOnline,
            Preferences,
            PreferencesDisabled,
            ProcessInfo,
            ProjectBlankSlate,
            ProjectExplorer,
            QuestionIcon,
            QuestionOutline,
            Refresh,
            ReloadEnabled,
            ReloadWkTree,
            ReplicationLarge,
            Repository,
            ReviewAcceptedIcon,
            ReviewApproved,
            ReviewBranch,
            ReviewChanges,
            ReviewNeedsChanges,
            ReviewPending,
            ReviewRejectedIcon,
            ReviewRequestedIcon,
            RightArrow,
            SelectMemberChecked,
            ServerTable,
            ShelveBannerIcon,
            ShelvedChangesDialog,
            ShowBranchIcon,
            ShowHiddenBranchesOff,
            ShowHiddenBranchesOn,
            StatusClosed,
            StatusDanger,
            StatusDraft,
            StatusHelp,
            StatusInfoMedium,
            StatusOk,
            StatusOpen,
            StatusRefresh,
            StatusSuccessMedium,
            StatusWarning,
            SyncView,
            SyncView_Highlighted,
            TableElemStatusUnknown,
            ToolbarHelp,
            TopbarOptions,
            Trash,
            TreeView,
            UserGroup,
            VfsFile,
            ViewModeList,
            ViewModeTree,
            Warn,
            WarnMessage,
            Warning16,
            WarningIconEmbedded,
            WarningXL,
            WizardSuccess,
            WkHelpIcon
        }

        /// <summary>
        /// The name is not used here: every name gives the same blank square with no outline, where
        /// the framework's catalogue gives the picture drawn for that name.
        /// </summary>
        public static IImage GetImage(Name name)
        {
            return CreateBlankImage(null);
        }

        /// <summary>
        /// The name is not used here either: only the tint shows, as the colour of the blank
        /// square's thin outline, so two names with one tint give identical images.
        /// </summary>
        public static IImage GetImage(Name name, ThemeBrushes.Name tint)
        {
            return CreateBlankImage(ThemeBrushes.GetBrush(tint));
        }

        public static IImage GetWarningBranchIcon(ThemeBrushes.Name tint)
        {
            return GetImage(Name.WarnMessage, tint);
        }

        public static IImage GetPendingChangesOverlayIcon(IImage icon)
        {
            DrawingGroup group = new DrawingGroup();
            group.Children.Add(new ImageDrawing { ImageSource = icon, Rect = new Rect(0, 0, ICON_SIZE, ICON_SIZE) });
            group.Children.Add(new GeometryDrawing
            {
                Brush = ThemeBrushes.GetBrush(ThemeBrushes.Name.WarningForeground),
                Geometry = new EllipseGeometry(new Rect(10, 10, 6, 6)),
            });
            return new DrawingImage(group);
        }

        /// <summary>
        /// This stub does not use isDynamic: a current workspace gets a tinted outline and any
        /// other workspace gets a plain blank square, so a dynamic workspace looks like any other.
        /// </summary>
        public static IImage GetWorkspaceIcon(bool isCurrent, bool isDynamic, ThemeBrushes.Name tint)
        {
            return isCurrent ? GetImage(Name.IconWorkspace, tint) : GetImage(Name.IconWorkspace);
        }

        /// <summary>
        /// The path is not used here: every file, whatever its name or type, gets the same blank
        /// square, where the framework's catalogue gives file art.
        /// </summary>
        public static IImage GetFileIcon(string path)
        {
            return CreateBlankImage(null);
        }

        public static IImage GetControlledFileIcon(string path)
        {
            return GetFileIcon(path);
        }

        public static IImage GetChangedFileIcon(string path)
        {
            return CreateBlankImage(ThemeBrushes.GetBrush(ThemeBrushes.Name.WarningForeground));
        }

        public static IImage GetCheckedOutFileIcon(string path)
        {
            return CreateBlankImage(ThemeBrushes.GetBrush(ThemeBrushes.Name.WarningForeground));
        }

        public static IImage GetDeletedFileIcon(string path)
        {
            return CreateBlankImage(ThemeBrushes.GetBrush(ThemeBrushes.Name.ErrorText));
        }

        public static IImage GetIgnoredFileIcon(string path)
        {
            return CreateBlankImage(ThemeBrushes.GetBrush(ThemeBrushes.Name.GrayMedium));
        }

        public static IImage GetControlledDirectoryIcon()
        {
            return GetDirectoryIcon();
        }

        public static IImage GetCheckedOutDirectoryIcon()
        {
            return GetDirectoryIcon(ThemeBrushes.Name.WarningForeground);
        }

        public static IImage GetDeletedDirectoryIcon()
        {
            return GetDirectoryIcon(ThemeBrushes.Name.ErrorText);
        }

        public static IImage GetIgnoredDirectoryIcon()
        {
            return GetDirectoryIcon(ThemeBrushes.Name.GrayMedium);
        }

        // The icon of a cut item: the same placeholder, drawn at half opacity.
        public static IImage GetSemiTransparentIcon(IImage icon)
        {
            // The icon passed in is not drawn here: the result is a new blank square whose outline
            // is gray at half opacity, so it does not show the original icon faded.
            return CreateBlankImage(new SolidColorBrush(Colors.Gray, 0.5));
        }

        public static IImage GetDirectoryIcon()
        {
            return CreateBlankImage(null);
        }

        public static IImage GetBrowseRepositoryDirectoryIcon()
        {
            return GetDirectoryIcon();
        }

        public static IImage GetBrowseRepositoryFileIcon(string name)
        {
            return GetFileIcon(name);
        }

        public static IImage GetDirectoryIcon(ThemeBrushes.Name tint)
        {
            return CreateBlankImage(ThemeBrushes.GetBrush(tint));
        }

        public static IImage GetSolvedDirectoryIcon()
        {
            return GetDirectoryIcon(ThemeBrushes.Name.ForegroundSuccess);
        }

        public static IImage GetUnsolvedDirectoryIcon()
        {
            return GetDirectoryIcon(ThemeBrushes.Name.ErrorText);
        }

        /// <summary>
        /// This stub gives no icon at all; a window given this null keeps the platform's default
        /// icon instead of the program's.
        /// </summary>
        public static WindowIcon GetApplicationWindowIcon()
        {
            return null;
        }

        /// <summary>
        /// An empty square with a faint outline in the tint colour, so that a placeholder keeps the
        /// layout of the icon it stands for.
        /// </summary>
        static IImage CreateBlankImage(IBrush tint)
        {
            GeometryDrawing drawing = new GeometryDrawing();
            drawing.Geometry = new RectangleGeometry(new Rect(0, 0, ICON_SIZE, ICON_SIZE));
            drawing.Brush = Brushes.Transparent;

            if (tint != null)
                drawing.Pen = new Pen(tint, 0.5);

            return new DrawingImage(drawing);
        }

        const double ICON_SIZE = 16;
    }
}
