/*
 * Shows the final state of a merge request that is no longer open: a bordered box with a status
 * icon, a title saying merged or closed, a hint line, and a button that asks to hide the branch.
 * The constructor builds the controls once and wires the button click through the exception
 * catcher. SetMergeInfo then fills in the icon, texts and button visibility, and it can be called
 * again to refresh them. A click only forwards to the operations object given at construction, and
 * the panel's look changes only through SetMergeInfo. Dispose unhooks the click handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;
using AppUiFramework.Theme;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel
{
    internal class CompletedMergeRequestStatusPanel : Border
    {
        /// <summary>
        /// Dispose unsets the click handler through this same instance that BuildComponents used to
        /// set it.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Expose the controls built in the constructor without letting callers replace them.
        /// </summary>
        internal Button HideBranchButton { get { return mHideBranchButton; } }
        internal TextBlock TitleTextBlock { get { return mTitleTextBlock; } }
        internal TextBlock SubtitleTextBlock { get { return mSubtitleTextBlock; } }

        internal CompletedMergeRequestStatusPanel(
            ICompletedMergeRequestStatusPanelOperations completedMergeRequestStatusPanelOperations)
        {
            mCompletedMergeRequestStatusPanelOperations = completedMergeRequestStatusPanelOperations;

            BuildComponents(
                out mIcon,
                out mTitleTextBlock,
                out mSubtitleTextBlock,
                out mHideBranchButton);
        }

        internal void SetMergeInfo(
            Codice.CM.Common.MergeRequestStatus mergeRequestStatus,
            bool isBranchHidden)
        {
            mIcon.Source = MergeRequestStatusVisuals.GetIcon(mergeRequestStatus);

            // Any status other than Merged gets the closed message, so an Open or Draft value
            // passed here would also read as closed.
            mTitleTextBlock.Text = mergeRequestStatus == Codice.CM.Common.MergeRequestStatus.Merged ?
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestMergedMessage) :
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestClosedMessage);

            // The key for the already-hidden case is used exactly as spelled here; the two
            // branches pick different localized strings.
            mSubtitleTextBlock.Text = isBranchHidden ?
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestBranchHiddenHinst) :
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestHideBranchHint);

            // Once the branch is hidden, the button disappears and the subtitle switches to the
            // hidden hint, so this panel cannot request hiding twice.
            mHideBranchButton.IsVisible = !isBranchHidden;
        }

        internal void Dispose()
        {
            // This is the only handler the panel registers, so it is the only one removed.
            mEventExceptionsCatcher.UnsetClickEvent(mHideBranchButton, HideBranchButton_Click);
        }

        void HideBranchButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            mCompletedMergeRequestStatusPanelOperations.HideBranch();
        }

        void BuildComponents(
            out Image icon,
            out TextBlock titleTextBlock,
            out TextBlock subtitleTextBlock,
            out Button hideBranchButton)
        {
            // Styles the Border itself, which this class is, before any child is built.
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Default);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.BorderDefault);
            BorderThickness = new Thickness(1);
            Padding = new Thickness(20, 10);

            icon = MergeRequestStatusSectionBuilder.CreateStatusIcon();
            titleTextBlock = MergeRequestStatusSectionBuilder.CreateSectionTitleTextBlock(true);

            // Icon and title share one row, passed as the middle argument to the AddChildren
            // helper with both outer slots null.
            DockPanel titleContainer = new DockPanel();
            titleContainer.AddChildren<Control>(
                null,
                new Control[] { icon, titleTextBlock },
                null);

            // Starts empty; SetMergeInfo supplies the real text.
            subtitleTextBlock = MergeRequestStatusSectionBuilder.BuildDescriptionTextBlock(string.Empty);
            subtitleTextBlock.Margin = MergeRequestStatusSectionBuilder.BuildDescriptionMargin();

            StackPanel rootPanel = new StackPanel();
            rootPanel.Children.Add(titleContainer);
            rootPanel.Children.Add(subtitleTextBlock);

            hideBranchButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeRequestHideBranchAction));

            hideBranchButton.VerticalAlignment = VerticalAlignment.Bottom;
            hideBranchButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            mEventExceptionsCatcher.SetClickEvent(hideBranchButton, HideBranchButton_Click);

            DockPanel contentPanel = new DockPanel();
            // The text stack and the button fill the last two slots of the helper, with the first
            // two left null.
            contentPanel.AddChildren(
                null,
                null,
                rootPanel,
                hideBranchButton);

            // The Border holds a single child, so all content goes through this one DockPanel.
            Child = contentPanel;
        }

        /// <summary>
        /// Readonly fields can be set only in the constructor, which is why BuildComponents hands
        /// them back through out parameters.
        /// </summary>
        readonly Image mIcon;
        readonly TextBlock mTitleTextBlock;
        readonly TextBlock mSubtitleTextBlock;
        readonly Button mHideBranchButton;
        readonly ICompletedMergeRequestStatusPanelOperations mCompletedMergeRequestStatusPanelOperations;
    }
}
