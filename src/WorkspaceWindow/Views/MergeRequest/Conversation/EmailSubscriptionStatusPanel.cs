/*
 * Shows whether the current user gets outgoing e-mail notifications for a code review and lets
 * them switch that setting. The owner builds the panel with a repository spec and an operations
 * object. It then pushes state in through SetSubscriptionStatus, which rewrites the button caption
 * and swaps the single child of the description panel. The button calls the operations object with
 * whatever status was stored last. When the e-mail trigger is off, the panel shows a two-link
 * label instead, whose links open the repository or organization settings page in a browser.
 */
using System;
using System.Collections.Generic;

using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.Utils;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using PlasticGui.WorkspaceWindow.MergeRequest.Conversation;

using UnityUrl = PlasticGui.UnityUrl;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation
{


    internal class EmailSubscriptionStatusPanel : Border
    {
        /// <summary>
        /// The readonly control fields are passed to BuildComponents as out arguments, which C#
        /// allows only inside a constructor; that is how they get assigned once while their
        /// construction stays in helper methods.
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
        /// Unhooks the click handler through the same catcher instance that hooked it, then
        /// disposes the link label. This must not be skipped, because that label stays referenced
        /// by the field even while it is detached from the description panel.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mSubscribeButton, SubscribeButton_Click);

            mEmailNotificationsAreDisabledLabel.Dispose();
        }

        /// <summary>
        /// These two calls only toggle IsEnabled; the caption and description stay as the last
        /// SetSubscriptionStatus left them.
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
        /// The status is stored even in the disabled branch, so the click handler later reads
        /// whatever arrived last. Each branch clears mDescriptionPanel before adding, so the panel
        /// always ends with exactly one child: either the link label or the reason text.
        /// </summary>
        internal void SetSubscriptionStatus(SubscriptionStatus status)
        {
            mSubscriptionStatus = status;

            // With the trigger off, the caption is reset to Subscribe even when IsSubscribed is
            // true, and the button is disabled so no subscribe call can be made from here.
            if (!status.IsCodeReviewEmailTriggerEnabled)
            {
                mSubscribeButton.IsEnabled = false;
                mSubscribeButton.Content = PlasticLocalization.GetString(PlasticLocalization.Name.Subscribe);

                mDescriptionPanel.Children.Clear();
                mDescriptionPanel.Children.Add(mEmailNotificationsAreDisabledLabel);

                return;
            }

            mSubscribeButton.IsEnabled = true;
            mSubscribeButton.Content = status.IsSubscribed ?
                PlasticLocalization.GetString(PlasticLocalization.Name.Unsubscribe) :
                PlasticLocalization.GetString(PlasticLocalization.Name.Subscribe);

            // The reason text is only refreshed on this path. With the trigger off,
            // mDescriptionTextBlock keeps its previous text but is not shown.
            mDescriptionTextBlock.Text = GetSubscriptionReasonText(status.SubscriptionReason);

            mDescriptionPanel.Children.Clear();
            mDescriptionPanel.Children.Add(mDescriptionTextBlock);
        }

        /// <summary>
        /// The click does not change mSubscriptionStatus or the caption. Both change only when the
        /// owner calls SetSubscriptionStatus again, for example after the operation completes.
        /// </summary>
        void SubscribeButton_Click(object sender, RoutedEventArgs args)
        {
            // The status is null until the first SetSubscriptionStatus call, and the button starts
            // disabled for that period.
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
            // Styles this Border itself as a rounded card with a 20-unit gap below it. The same
            // values are used by the attributes panel in this folder.
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Normal);
            Margin = new Avalonia.Thickness(0, 0, 0, 20);
            Padding = new Avalonia.Thickness(20, 10);

            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.AppBackground);
            BorderThickness = new Avalonia.Thickness(1);

            MinWidth = 350;

            DockPanel contentPanel = BuildContentPanel(
                out subscribeButton,
                out descriptionTextBlock,
                out emailNotificationsAreDisabledLabel,
                out descriptionPanel);

            TextBlock emailNotificationsTitle = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.OutgoingEmailNotifications));
            emailNotificationsTitle.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;
            emailNotificationsTitle.FontWeight = FontWeight.SemiBold;
            emailNotificationsTitle.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

            AppUiFramework.ControlBuilder.TextBlocks.AddH4Class(emailNotificationsTitle);

            DockPanel titlePanel = new DockPanel();
            titlePanel.AddChildren(
                null,
                emailNotificationsTitle,
                null,
                null,
                null);

            // The outer dock panel places the title row and the content panel through the same
            // five-slot AddChildren helper used throughout this file.
            DockPanel panel = new DockPanel();
            panel.AddChildren(
                titlePanel,
                null,
                contentPanel,
                null,
                null);

            Child = panel;
        }

        void OpenOrganizationSettings()
        {
            // Runs on the calling thread. The organization is parsed from the server string of the
            // repository spec.
            OpenBrowser.TryOpen(UnityUrl.UnityDashboard.Plastic.GetForConfigureOrganizationSettings(
                ServerOrganizationParser.GetOrganizationFromServer(mRepSpec.Server)));
        }

        void OpenRepositorySettings()
        {
            // Unlike the organization link, this one needs GetProjectGuid from the Plastic API, so
            // the whole lookup runs on the thread pool. Any failure there, whether in the lookup
            // or the browser launch, is logged and not rethrown.
            PlasticThreadPool.Run(_ =>
            {
                try
                {
                    OpenBrowser.TryOpen(UnityUrl.UnityDashboard.Plastic.GetForConfigureRepositorySettings(
                        ServerOrganizationParser.GetOrganizationFromServer(mRepSpec.Server),
                        PlasticGui.Plastic.API.GetProjectGuid(mRepSpec).ToString(),
                        mRepSpec.Name));
                }
                catch (Exception ex)
                {
                    ExceptionsHandler.LogException("OpenRepositorySettings", ex);
                }
            });
        }

        DockPanel BuildContentPanel(
            out Button subscribeButton,
            out TextBlock descriptionTextBlock,
            out MultiLinkLabel emailNotificationsAreDisabledLabel,
            out Panel descriptionPanel)
        {
            DockPanel result = new DockPanel();
            result.Margin = new Avalonia.Thickness(0, 15, 0, 10);

            subscribeButton = AppUiFramework.ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Subscribe));
            subscribeButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            subscribeButton.FontWeight = FontWeight.SemiBold;
            subscribeButton.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Normal);
            subscribeButton.MinHeight = 25;
            // Starts disabled so nothing can be clicked before a status exists.
            subscribeButton.IsEnabled = false;

            mEventExceptionsCatcher.SetClickEvent(subscribeButton, SubscribeButton_Click);

            descriptionTextBlock = AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock();
            descriptionTextBlock.TextWrapping = TextWrapping.Wrap;
            descriptionTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;

            // Link captions and actions are paired by list index. EnableIt opens the repository
            // settings and EnableAsAdministrator opens the organization settings, so both lists
            // must be reordered together.
            MultiLinkLabelData data = new MultiLinkLabelData(
                PlasticLocalization.GetString(PlasticLocalization.Name.EmailNotificationsAreDisabled),
                new List<string>()
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.EnableIt),
                    PlasticLocalization.GetString(PlasticLocalization.Name.EnableAsAdministrator)
                },
                new List<Action>()
                {
                    OpenRepositorySettings,
                    OpenOrganizationSettings
                });

            emailNotificationsAreDisabledLabel = new MultiLinkLabel(data);
            emailNotificationsAreDisabledLabel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;

            descriptionPanel = new Panel();
            // The text block is the initial child. SetSubscriptionStatus replaces it when the
            // trigger is disabled.
            descriptionPanel.Children.Add(descriptionTextBlock);

            result.AddChildren(
                subscribeButton,
                null,
                descriptionPanel,
                null,
                null);
            return result;
        }

        /// <summary>
        /// Maps the six known reasons to their texts. Any other enum value falls through the switch
        /// to the generic unknown-reason text instead of throwing.
        /// </summary>
        static string GetSubscriptionReasonText(ObjectSubscriptionReason reason)
        {
            switch (reason)
            {
                case ObjectSubscriptionReason.OldSubscriptionUnknownReason:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.SubscriptionReasonOldUnknown);
                case ObjectSubscriptionReason.ActorCreatesObject:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.SubscriptionReasonActorCreatesObject);
                case ObjectSubscriptionReason.AssignedMaintainer:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.SubscriptionReasonAssignedMaintainer);
                case ObjectSubscriptionReason.Watcher:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.SubscriptionReasonWatcher);
                case ObjectSubscriptionReason.ActorChangesObjectState:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.SubscriptionReasonActorChangesObjectState);
                case ObjectSubscriptionReason.ActorParticipates:
                    return PlasticLocalization.GetString(
                        PlasticLocalization.Name.SubscriptionReasonActorParticipates);
            }

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.SubscriptionReasonUnknown);
        }

        SubscriptionStatus mSubscriptionStatus;
        readonly RepositorySpec mRepSpec;
        readonly IEmailSubscriptionStatusOperations mOperations;
        /// <summary>
        /// A single instance must both set and unset the click handler, so it is created with the
        /// field rather than inside BuildComponents.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly Panel mDescriptionPanel;
        readonly Button mSubscribeButton;
        readonly TextBlock mDescriptionTextBlock;
        readonly MultiLinkLabel mEmailNotificationsAreDisabledLabel;
    }
}
