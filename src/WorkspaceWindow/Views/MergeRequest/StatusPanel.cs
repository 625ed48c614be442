/*
 * Wraps a primary button that opens a flyout holding a ReviewStatusPopup, and passes reviewer
 * status, counts and disposal on to that popup.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Threading;

using AppUiFramework.Controls;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.WorkspaceWindow.MergeRequest;

using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest
{
    internal class StatusPanel
    {
        internal ReviewStatusPopup ReviewStatusPopup { get { return mReviewStatusPopup; } }
        internal Button Button { get { return mButton; } }

        /// <summary>
        /// The flyout opens below the button, aligned to its left edge. The button starts disabled
        /// until a reviewer status is set.
        /// </summary>
        internal StatusPanel(IStatusPanelOperations statusPanelOperations)
        {
            Flyout flyout = new Flyout();
            flyout.Placement = PlacementMode.BottomEdgeAlignedLeft;

            mReviewStatusPopup = new ReviewStatusPopup(
                flyout, statusPanelOperations);

            flyout.Content = mReviewStatusPopup;

            mButton = AppUiFramework.ControlBuilder.Buttons.
                CreatePrimaryFlyoutButton(flyout);

            mButton.Content = PlasticLocalization.GetString(
                PlasticLocalization.Name.MergeRequestLabelButtonCodeReviewStatus);

            mButton.IsEnabled = false;
            mButton.Padding = new Avalonia.Thickness(15, 0, 0, 0);
        }

        /// <summary>
        /// A null status disables the button and leaves the popup's last status as it was. A value
        /// updates the popup and enables the button.
        /// </summary>
        internal void SetCurrentReviewerStatus(CodeReviewStatus? currentReviewerStatus)
        {
            if (currentReviewerStatus.HasValue)
                mReviewStatusPopup.SetCurrentReviewerStatus(currentReviewerStatus.Value);

            mButton.IsEnabled = currentReviewerStatus.HasValue;
        }

        internal void SetData(int numOfPendingChanges, int numOfPendingQuestions)
        {
            mReviewStatusPopup.SetData(numOfPendingChanges, numOfPendingQuestions);
        }

        internal void Dispose()
        {
            mReviewStatusPopup.Dispose();
        }

        readonly ReviewStatusPopup mReviewStatusPopup;
        readonly Button mButton;
    }
}
