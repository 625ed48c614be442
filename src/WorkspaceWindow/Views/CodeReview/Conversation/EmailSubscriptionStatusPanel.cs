/*
 * Shows a bordered email notifications box for a code review, with a subscribe/unsubscribe button
 * and a line of explanatory text. The controls are built with the button disabled.
 * SetSubscriptionStatus stores the latest status and switches the box between two states. When the
 * review email trigger is off, the button stays disabled and a label linking to the repository and
 * organization settings pages replaces the text. Otherwise the button caption toggles and the text
 * explains why the user is subscribed. A click chooses subscribe or unsubscribe from the stored
 * status and hands the call to the operations object.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using Codice.CM.Common;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.Utils;

using PlasticGui;
using PlasticGui.WorkspaceWindow.CodeReview;
using PlasticGui.WorkspaceWindow.CodeReview.Conversation;
using PlasticGui.Plastic;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.Conversation
{
    internal class EmailSubscriptionStatusPanel : Border
    {
        /// <summary>
        /// The control fields are readonly, so they are assigned through BuildComponents' out
        /// parameters while still inside the constructor.
        /// </summary>
        internal EmailSubscriptionStatusPanel(
            RepositorySpec repSpec,
            IEmailSubscriptionStatusOperations operations)
        {
            mRepSpec = repSpec;
            mOperations = operations;

            BuildComponents(
                out mSubscribeButton,
                out mDescriptionTextBlock,
                out mEmailNotificationsAreDisabledLabel,
                out mDescriptionPanel);
        }

        /// <summary>
        /// Unregisters the handler with the same delegate and translator used when it was set in
        /// BuildContentPanel.
        /// </summary>
        internal void Dispose()
        {
            EventExceptionsCatcher.UnsetClickEvent(
                mSubscribeButton, SubscribeButton_Click, mEventsTranslator);

            mEmailNotificationsAreDisabledLabel.Dispose();
        }

        /// <summary>
        /// A later SetSubscriptionStatus overrides this, re-enabling the button whenever the email
        /// trigger is on.
        /// </summary>
        internal void DisableSubscriptionButton()
        {
            mSubscribeButton.IsEnabled = false;
        }

        internal void EnableSubscriptionButton()
        {
            mSubscribeButton.IsEnabled = true;
        }

        /// <summary>
        /// status must not be null, since its properties are read directly. With the trigger off,
        /// the button is disabled, captioned Subscribe, and the links label replaces the text. With
        /// the trigger on and IsSubscribed true, the caption reads Unsubscribe and the text shows
        /// the reason.
        /// </summary>
        internal void SetSubscriptionStatus(SubscriptionStatus status)
        {
            mSubscriptionStatus = status;

            if (!status.IsCodeReviewEmailTriggerEnabled)
            {
                mSubscribeButton.IsEnabled = false;
                mSubscribeButton.Content = PlasticLocalization.GetString(
                    PlasticLocalization.Name.Subscribe);

                // Clear followed by Add keeps exactly one child in the description panel; both
                // candidate controls are reused rather than rebuilt.
                mDescriptionPanel.Children.Clear();
                mDescriptionPanel.Children.Add(mEmailNotificationsAreDisabledLabel);
                return;
            }

            mSubscribeButton.IsEnabled = true;

            mSubscribeButton.Content = status.IsSubscribed ?
                PlasticLocalization.GetString(PlasticLocalization.Name.Unsubscribe) :
                PlasticLocalization.GetString(PlasticLocalization.Name.Subscribe);

            mDescriptionTextBlock.Text = GetSubscriptionReasonText(
                status.SubscriptionReason);

            mDescriptionPanel.Children.Clear();
            mDescriptionPanel.Children.Add(mDescriptionTextBlock);
        }

        /// <summary>
        /// Caption and action both come from IsSubscribed, so they always agree. The stored status
        /// is not changed here; the new state only shows after the next SetSubscriptionStatus call.
        /// </summary>
        void SubscribeButton_Click(object sender, RoutedEventArgs e)
        {
            // No status has arrived yet, so there is nothing to toggle.
            if (mSubscriptionStatus == null)
                return;

            if (mSubscriptionStatus.IsSubscribed)
            {
                mOperations.UnsubscribeCurrentUser();
                return;
            }

            mOperations.SubscribeCurrentUser();
        }

        void BuildComponents(
            out Button subscribeButton,
            out TextBlock descriptionTextBlock,
            out MultiLinkLabel emailNotificationsAreDisabledLabel,
            out Panel descriptionPanel)
        {
            // MinWidth 350 is a floor even when ConversationPanel binds this panel's Width to the
            // reviewers panel.
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Comment);
            Margin = new Avalonia.Thickness(0, 0, 0, 20);
            Padding = new Avalonia.Thickness(20, 10);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.TaskItemBorder);
            BorderThickness = new Avalonia.Thickness(1);
            MinWidth = 350;

            DockPanel contentPanel = BuildContentPanel(
                out subscribeButton,
                out descriptionTextBlock,
                out emailNotificationsAreDisabledLabel,
                out descriptionPanel);

            TextBlock emailNotificationsLabel = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.EmailNotifications));

            emailNotificationsLabel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;
            emailNotificationsLabel.FontWeight = Avalonia.Media.FontWeight.SemiBold;
            emailNotificationsLabel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

            TextBlocks.AddH4Class(emailNotificationsLabel);

            DockPanel titlePanel = new DockPanel();
            titlePanel.AddChildren(null, emailNotificationsLabel);

            DockPanel mainPanel = new DockPanel();
            mainPanel.AddChildren(titlePanel, null, contentPanel);

            Child = mainPanel;
        }

        /// <summary>
        /// Runs on the calling thread and builds the dashboard address from the organization parsed
        /// out of the server name.
        /// </summary>
        void OpenOrganizationSettings()
        {
            OpenBrowser.TryOpen(UnityUrl.UnityDashboard.Plastic.
                GetForConfigureOrganizationSettings(
                    ServerOrganizationParser.GetOrganizationFromServer(mRepSpec.Server)));
        }

        void OpenRepositorySettings()
        {
            // The project GUID lookup and the browser launch run on a pool thread so the UI stays
            // responsive. Any exception from them is logged instead of reaching the click path.
            PlasticThreadPool.Run(delegate
            {
                try
                {
                    OpenBrowser.TryOpen(UnityUrl.UnityDashboard.Plastic.
                        GetForConfigureRepositorySettings(
                            ServerOrganizationParser.GetOrganizationFromServer(mRepSpec.Server),
                            API.GetProjectGuid(mRepSpec).ToString(),
                            mRepSpec.Name));
                }
                catch (Exception ex)
                {
                    ExceptionsHandler.LogException(
                        "OpenRepositorySettings",
                        ex);
                }
            });
        }

        /// <summary>
        /// Assembles the button and the swappable description area beneath it. mEventsTranslator
        /// already exists here because field initializers run before the constructor body.
        /// </summary>
        DockPanel BuildContentPanel(
            out Button subscribeButton,
            out TextBlock descriptionTextBlock,
            out MultiLinkLabel emailNotificationsAreDisabledLabel,
            out Panel descriptionPanel)
        {
            DockPanel contentPanel = new DockPanel();
            contentPanel.Margin = new Avalonia.Thickness(0, 15, 0, 10);

            subscribeButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Subscribe));

            subscribeButton.HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
            subscribeButton.FontWeight = Avalonia.Media.FontWeight.SemiBold;
            subscribeButton.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.RegularText);
            subscribeButton.MinHeight = 25;
            // Starts disabled until the first SetSubscriptionStatus supplies a status.
            subscribeButton.IsEnabled = false;

            EventExceptionsCatcher.SetClickEvent(
                subscribeButton, SubscribeButton_Click, mEventsTranslator);

            descriptionTextBlock = TextBlocks.CreateTextBlock();
            descriptionTextBlock.TextWrapping = Avalonia.Media.TextWrapping.Wrap;
            descriptionTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;

            // Link texts and actions are paired by position: the first text opens repository
            // settings and the second opens organization settings, so both lists must keep the
            // same order.
            MultiLinkLabelData data = new MultiLinkLabelData(
                PlasticLocalization.GetString(PlasticLocalization.Name.EmailNotificationsAreDisabled),
                new System.Collections.Generic.List<string>() {
                    PlasticLocalization.GetString(PlasticLocalization.Name.RepositoryEmailSettings),
                    PlasticLocalization.GetString(PlasticLocalization.Name.OrganizationEmailSettings)
                    },
                new System.Collections.Generic.List<System.Action>() {
                    OpenRepositorySettings,
                    OpenOrganizationSettings
                    });

            emailNotificationsAreDisabledLabel = new MultiLinkLabel(data);
            emailNotificationsAreDisabledLabel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;

            // Initially holds the text block; SetSubscriptionStatus swaps it with the links label
            // when the trigger is off.
            descriptionPanel = new Panel();
            descriptionPanel.Children.Add(descriptionTextBlock);

            contentPanel.AddChildren(subscribeButton, null, descriptionPanel);

            return contentPanel;
        }

        /// <summary>
        /// Maps each listed reason to its localized sentence; any value not listed falls through to
        /// the Unknown text.
        /// </summary>
        static string GetSubscriptionReasonText(ObjectSubscriptionReason reason)
        {
            switch (reason)
            {
                case ObjectSubscriptionReason.IsOwner:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.SubscriptionReason_IsOwner);
                case ObjectSubscriptionReason.IsOwnerAndReviewer:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.SubscriptionReason_IsOwnerAndReviewer);
                case ObjectSubscriptionReason.IsReviewer:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.SubscriptionReason_IsReviewer);
                case ObjectSubscriptionReason.HasUnreadComments:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.SubscriptionReason_HasUnreadComments);
                case ObjectSubscriptionReason.ManuallySubscribed:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.SubscriptionReason_ManuallySubscribed);
                case ObjectSubscriptionReason.AllReasons:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.SubscriptionReason_AllReasons);
                default:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.SubscriptionReason_Unknown);
            }
        }

        /// <summary>
        /// Null until the first SetSubscriptionStatus; the click handler checks for that.
        /// </summary>
        SubscriptionStatus mSubscriptionStatus;

        readonly RepositorySpec mRepSpec;
        readonly IEmailSubscriptionStatusOperations mOperations;
        readonly Panel mDescriptionPanel;
        readonly Button mSubscribeButton;
        readonly TextBlock mDescriptionTextBlock;
        readonly MultiLinkLabel mEmailNotificationsAreDisabledLabel;
        /// <summary>
        /// The same instance must be passed to both SetClickEvent and UnsetClickEvent.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();
    }
}
