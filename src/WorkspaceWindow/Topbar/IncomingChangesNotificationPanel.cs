/*
 * Shows a topbar banner that slides into view when there are incoming changes for the current
 * workspace and slides out otherwise. It offers one button that either updates the workspace or
 * opens the incoming changes view. The constructor builds the image, text and button inside a dock
 * panel and moves the banner off-screen. It then attaches a 600 ms render-transform transition, so
 * later Show and Hide calls animate by swapping between two translateY transforms. The interface
 * Show and Hide compare the reported workspace with the one stored by SetWorkspace and ignore any
 * other. Initialize supplies the collaborators the button needs; while they are missing, a click
 * does nothing.
 */
using System;

using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Transformation;

using AppUiFramework;
using AppUiFramework.Controls.Notifications;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.CheckIncomingChanges;
using PlasticGui.WorkspaceWindow.PendingChanges;
using PlasticGui.WorkspaceWindow.Update;

using Action = PlasticGui.WorkspaceWindow.CheckIncomingChanges.Action;

namespace PlasticAvalonia.WorkspaceWindow.Topbar
{
    internal class IncomingChangesNotificationPanel : Border, IUpdateIncomingChanges
    {
        internal IncomingChangesNotificationPanel(WindowNotificationControl windowNotificationControl)
        {
            mWindowNotificationControl = windowNotificationControl;

            BuildComponents();

            // Hide runs before SetupVisibilityAnimation so the first off-screen position is
            // applied with no transition attached, and the banner starts hidden without visibly
            // sliding away.
            Hide();

            SetupVisibilityAnimation();
        }

        /// <summary>
        /// Stores the collaborators used by Button_Click; either may be null, in which case the
        /// branch that needs it is skipped.
        /// </summary>
        internal void Initialize(
            IMergeViewLauncher mergeViewLauncher,
            UpdateWorkspaceOperation updateWorkspaceOperation)
        {
            mMergeViewLauncher = mergeViewLauncher;
            mUpdateWorkspaceOperation = updateWorkspaceOperation;
        }

        /// <summary>
        /// Changing workspace hides the banner immediately, so a notice that belonged to the
        /// previous workspace does not stay on screen.
        /// </summary>
        internal void SetWorkspace(WorkspaceInfo wkInfo)
        {
            mWkInfo = wkInfo;

            Hide();
        }

        /// <summary>
        /// Detaches the click handler that BuildComponents attached through the same catcher.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mButton, Button_Click);
        }

        void IUpdateIncomingChanges.Show(
            WorkspaceInfo wkInfo,
            string infoText,
            string actionText,
            string tooltipText,
            Severity severity,
            Action action)
        {
            // Notifications for any workspace other than the stored one are dropped.
            if (!mWkInfo.Equals(wkInfo))
                return;

            // The action is stored so Button_Click knows which branch to run; image, texts and
            // colors are then all chosen before the transform swap starts the slide-in.
            mAction = action;

            SetImage(severity);
            SetTexts(infoText, actionText, tooltipText);
            SetColors(severity);

            // Moving from the hidden -38px offset to translateY(0px) lets the transition animate
            // the banner down into place; calling Show while already visible just refreshes its
            // content.
            RenderTransform = mVisibleRenderTransform;
        }

        void IUpdateIncomingChanges.Hide(WorkspaceInfo wkInfo)
        {
            if (!mWkInfo.Equals(wkInfo))
                return;

            Hide();
        }

        /// <summary>
        /// Update runs a full workspace update and shows a completion notice in the window
        /// notification control when it finishes. Any other action opens the incoming changes view
        /// for the stored workspace. Each branch returns silently when its collaborator from
        /// Initialize is missing.
        /// </summary>
        void Button_Click(object sender, EventArgs e)
        {
            if (mAction == Action.Update)
            {
                if (mUpdateWorkspaceOperation == null)
                    return;

                mUpdateWorkspaceOperation.Run(
                    UpdateWorkspaceOperation.UpdateType.Workspace,
                    null,
                    () => ShowWindowNotification.ForWorkspaceUpdateCompleted(mWindowNotificationControl));

                return;
            }

            if (mMergeViewLauncher == null)
                return;

            ShowIncomingChanges.FromNotificationBar(mWkInfo, mMergeViewLauncher);
        }

        /// <summary>
        /// Hiding only shifts the banner up by 38 px, without changing IsVisible, so the same
        /// transition animates it out of view.
        /// </summary>
        void Hide()
        {
            RenderTransform = mHiddenRenderTransform;
        }

        void SetTexts(string infoText, string actionText, string tooltipText)
        {
            mTextField.Text = infoText;
            // The text and the button share the same tooltip.
            ToolTip.SetTip(mTextField, tooltipText);
            mButton.Content = actionText;
            ToolTip.SetTip(mButton, tooltipText);
        }

        void SetImage(Severity severity)
        {
            // Only Severity.Alert gets the alert icon; every other severity falls back to the info
            // icon.
            mImage.Source = severity == Severity.Alert
                ? PlasticImages.GetImage(PlasticImages.Name.IncomingChangesAlert, ThemeBrushes.Name.NotificationAlertIcon)
                : PlasticImages.GetImage(PlasticImages.Name.IncomingChangesInfo, ThemeBrushes.Name.NotificationInfoIcon);
        }

        void SetColors(Severity severity)
        {
            // Border and fill follow the same rule as the icon: alert brushes for Alert, info
            // brushes for anything else.
            BorderBrush = severity == Severity.Alert
                ? ThemeBrushes.GetBrush(ThemeBrushes.Name.NotificationAlertBorder)
                : ThemeBrushes.GetBrush(ThemeBrushes.Name.NotificationInfoBorder);

            Background = severity == Severity.Alert
                ? ThemeBrushes.GetBrush(ThemeBrushes.Name.NotificationAlertFill)
                : ThemeBrushes.GetBrush(ThemeBrushes.Name.NotificationInfoFill);
        }

        void BuildComponents()
        {
            BorderThickness = new Thickness(1);
            Margin = new Thickness(0, 5, 0, 5);
            CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.SmallCornerRadius);
            Padding = new Thickness(5, 0, 5, 0);

            DockPanel dockPanel = new DockPanel();

            mImage = ControlBuilder.Images.CreateImage(null, 15);
            mImage.Margin = new Thickness(5, 0, 0, 0);

            mTextField = ControlBuilder.TextBlocks.CreateTextBlock();
            mTextField.FontWeight = FontWeight.SemiBold;
            // Long info text is cut with an ellipsis so it never pushes the button out of the row.
            mTextField.TextTrimming = TextTrimming.CharacterEllipsis;
            mTextField.VerticalAlignment = VerticalAlignment.Center;
            mTextField.Margin = new Thickness(5, 0, 0, 0);

            mButton = ControlBuilder.Buttons.CreateButton(string.Empty);
            mButton.VerticalAlignment = VerticalAlignment.Center;
            mButton.MinHeight = 0;
            mButton.Padding = new Thickness(15, 2, 15, 2);
            mButton.Margin = new Thickness(10, 3, 0, 3);
            mEventExceptionsCatcher.SetClickEvent(mButton, Button_Click);

            // The image docks left and the button right; the text block is added last, so the
            // DockPanel gives it the remaining middle space.
            DockPanel.SetDock(mImage, Dock.Left);
            DockPanel.SetDock(mButton, Dock.Right);

            dockPanel.Children.Add(mImage);
            dockPanel.Children.Add(mButton);
            dockPanel.Children.Add(mTextField);

            Child = dockPanel;
        }

        void SetupVisibilityAnimation()
        {
            // From here on, every RenderTransform change takes 600 ms with an exponential
            // ease-out, moving fast at first and then settling.
            TransformOperationsTransition transition = new TransformOperationsTransition();
            transition.Duration = TimeSpan.FromMilliseconds(600);
            transition.Property = Visual.RenderTransformProperty;
            transition.Easing = new ExponentialEaseOut();

            Transitions = new Transitions();
            Transitions.Add(transition);
        }

        readonly AppUiFramework.Controls.Notifications.WindowNotificationControl mWindowNotificationControl;

        /// <summary>
        /// Shared static transforms: the hidden one lifts the banner 38 px above its slot, and the
        /// visible one puts it back at its resting position.
        /// </summary>
        static TransformOperations mHiddenRenderTransform =
            TransformOperations.Parse("translateY(-38px)");
        static TransformOperations mVisibleRenderTransform =
            TransformOperations.Parse("translateY(0px)");

        WorkspaceInfo mWkInfo;
        Action mAction;
        IMergeViewLauncher mMergeViewLauncher;
        UpdateWorkspaceOperation mUpdateWorkspaceOperation;

        Image mImage;
        TextBlock mTextField;
        Button mButton;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
