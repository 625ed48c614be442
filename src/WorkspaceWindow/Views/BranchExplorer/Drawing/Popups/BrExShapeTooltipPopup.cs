/*
 * Shows a popup tooltip for one Branch Explorer shape, with its content loaded in the background
 * and its opening and closing driven by pointer movement. When the pointer enters the shape, two
 * delayed runners start: one fills the content and one opens the popup. Leaving the shape or the
 * popup content starts a delayed close, which closes only if the pointer is in neither. The
 * content starts as a loading tooltip and is then replaced by a ShapeTooltip, or by a
 * LinkedTaskTooltip when an issue tracker in IssueTracker mode finds a task for the branch. A fill
 * failure shows the loading tooltip in its error state. Dispose removes the handlers that
 * BuildComponents attaches and disposes any child tooltips.
 */
using System;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Input;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes.Tooltip;

using PlasticGui;

using Codice.Client.BaseCommands;
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.Config;
using Codice.Client.Common.Threading;
using Codice.Client.IssueTracker;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Popups
{
    internal class BrExShapeTooltipPopup : Popup
    {
        internal ContentControl Content { get { return mContent; } }
        internal ShapeTooltip ShapeTooltip { get { return mShapeTooltip; } }
        internal LinkedTaskTooltip LinkedTaskTooltip { get { return mLinkedTaskTooltip; } }

        internal BrExShapeTooltipPopup(BrExShape shape)
        {
            // mShape must be set before BuildComponents, which attaches handlers to it and reads
            // its BranchDraw.
            mShape = shape;

            BuildComponents();
            // The popup starts on the loading content, so if it opens before the first fill
            // completes it shows that state rather than an empty control.
            ShowLoadingTooltip();

            // The calculate runner gets a smaller value than the show runner, so the content fill
            // can start before the popup opens; the close runner gets the smallest value.
            mDelayedCalculateTooltipActionRunner = new DelayedActionRunner(200, DelayedCalculateTooltip);
            mDelayedShowTooltipActionRunner = new DelayedActionRunner(400, DelayedOpenTooltip);
            mDelayedCloseTooltipActionRunner = new DelayedActionRunner(150, DelayedCloseTooltip);
        }

        /// <summary>
        /// Removes each of the five handlers registered in BuildComponents, using the same
        /// mEventsTranslator instance.
        /// </summary>
        internal void Dispose()
        {
            IsOpen = false;

            EventExceptionsCatcher.UnsetPointerPressedEvent(
                mShape,
                OnShapePointerPressed,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetPointerEnteredEvent(
                mShape,
                OnShapePointerEntered,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetPointerExitedEvent(
                mShape,
                OnShapePointerExited,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetPointerEnteredEvent(
                mContent,
                OnTooltipPointerEntered,
                mEventsTranslator);

            EventExceptionsCatcher.UnsetPointerExitedEvent(
                mContent,
                OnTooltipPointerExited,
                mEventsTranslator);

            // Both child tooltips are created lazily and may still be null here.
            if (mShapeTooltip != null)
                mShapeTooltip.Dispose();

            if (mLinkedTaskTooltip != null)
                mLinkedTaskTooltip.Dispose();
        }

        /// <summary>
        /// Runs the content fill at once, without waiting for the runner delay.
        /// </summary>
        internal void RaiseCalculateTooltipForTesting()
        {
            DelayedCalculateTooltip();
        }

        /// <summary>
        /// A press counts as leaving the shape: pending fill and show actions stop and the popup
        /// closes at once, without waiting for the close runner.
        /// </summary>
        void OnShapePointerPressed(object sender, PointerEventArgs e)
        {
            mIsPointerInShape = false;

            mDelayedCalculateTooltipActionRunner.Stop();
            mDelayedShowTooltipActionRunner.Stop();

            IsOpen = false;
        }

        void OnShapePointerEntered(object sender, PointerEventArgs e)
        {
            mIsPointerInShape = true;

            mDelayedCalculateTooltipActionRunner.Run();
            mDelayedShowTooltipActionRunner.Run();
        }

        /// <summary>
        /// The close is delayed so the pointer can move from the shape onto the popup;
        /// OnTooltipPointerEntered then sets its flag and DelayedCloseTooltip returns without
        /// closing.
        /// </summary>
        void OnShapePointerExited(object sender, PointerEventArgs e)
        {
            mIsPointerInShape = false;

            mDelayedCloseTooltipActionRunner.Run();
        }

        void OnTooltipPointerEntered(object sender, PointerEventArgs e)
        {
            mIsPointerInTooltip = true;
        }

        void OnTooltipPointerExited(object sender, PointerEventArgs e)
        {
            mIsPointerInTooltip = false;

            mDelayedCloseTooltipActionRunner.Run();
        }

        void DelayedOpenTooltip()
        {
            // Opens if the pointer is still over either the shape or the popup when the delay
            // ends.
            if (!mIsPointerInShape && !mIsPointerInTooltip)
                return;

            IsOpen = true;
        }

        void DelayedCloseTooltip()
        {
            if (mIsPointerInShape || mIsPointerInTooltip)
                return;

            IsOpen = false;
        }

        void DelayedCalculateTooltip()
        {
            // Allows only one fill at a time; a request made while a fill is pending is dropped,
            // not queued.
            if (mIsFillingTooltip)
                return;

            // Only resets the loading tooltip's state, for example after an earlier error; the
            // current content stays until the fill completes.
            mLoadingTooltip.SetLoading();

            // mIssueTracker is set only by BuildLinkedTaskTooltip, so for shapes it skips, this
            // check is false and the default tooltip is used.
            if (ShouldShowLinkedTask(mIssueTracker))
            {
                if (mLinkedTaskTooltip == null)
                    BuildLinkedTaskTooltip();

                FillLinkedTaskTooltip();
                return;
            }

            FillDefaultTooltip();
        }

        void FillLinkedTaskTooltip()
        {
            // Cleared in the completion delegate whether or not the work failed, so an error does
            // not block later fills.
            mIsFillingTooltip = true;

            // Both locals are written by the work delegate and read by the completion delegate.
            ShapeTooltipInfo tooltipInfo = null;
            PlasticTask task = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    tooltipInfo = GetShapeTooltipInfo.ForShape(
                        mShape.GetVirtualShapeForSelection());

                    // The task is looked up by the branch caption text.
                    task = mIssueTracker.Extension.GetTaskForBranch(
                        mShape.BranchDraw.Caption);
                },
                delegate
                {
                    mIsFillingTooltip = false;

                    // On failure the exception is logged and the popup shows the loading tooltip
                    // in its error state.
                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.LogException("FillLinkedTaskTooltip", waiter.Exception);
                        mLoadingTooltip.SetError();
                        ShowLoadingTooltip();
                        return;
                    }

                    // A branch with no linked task falls back to the plain shape tooltip, even in
                    // issue tracker mode.
                    if (task == null)
                    {
                        ShowShapeTooltip(tooltipInfo);
                        return;
                    }

                    ShowLinkedTaskTooltip(task, tooltipInfo);
                });
        }

        void FillDefaultTooltip()
        {
            mIsFillingTooltip = true;

            ShapeTooltipInfo tooltipInfo = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    tooltipInfo = GetShapeTooltipInfo.ForShape(
                        mShape.GetVirtualShapeForSelection());
                },
                delegate
                {
                    mIsFillingTooltip = false;

                    if (waiter.Exception != null)
                    {
                        ExceptionsHandler.LogException("FillDefaultTooltip", waiter.Exception);
                        mLoadingTooltip.SetError();
                        ShowLoadingTooltip();
                        return;
                    }

                    ShowShapeTooltip(tooltipInfo);
                });
        }

        void ShowLinkedTaskTooltip(PlasticTask task, ShapeTooltipInfo tooltipInfo)
        {
            mLinkedTaskTooltip.SetInfo(
                task, tooltipInfo.BranchInfo, tooltipInfo.Owner, mIssueTracker.Extension);
            mContent.Content = mLinkedTaskTooltip;
        }

        void ShowShapeTooltip(ShapeTooltipInfo tooltipInfo)
        {
            // Created once and reused, with SetInfo overwriting its fields on each fill.
            if (mShapeTooltip == null)
                mShapeTooltip = new ShapeTooltip();

            mShapeTooltip.SetInfo(tooltipInfo);
            mContent.Content = mShapeTooltip;
        }

        void ShowLoadingTooltip()
        {
            mContent.Content = mLoadingTooltip;
        }

        void BuildLinkedTaskTooltip()
        {
            // Only branch and branch caption shapes that have a BranchDraw get an issue tracker,
            // so mIssueTracker stays null for all other shapes.
            if (mShape.BranchDraw == null)
                return;

            if (mShape as BranchShape == null &&
                mShape as BranchCaptionShape == null)
                return;

            // The cast throws if Tag holds anything other than a BrExObject.
            BrExObject branchObject = (BrExObject)mShape.BranchDraw.Tag;

            mIssueTracker = PlasticGui.Plastic.API.GetIssueTracker(
                GlobalConfig.Instance, branchObject.SourceRepInfo.GetRepSpec());

            if (!ShouldShowLinkedTask(mIssueTracker))
                return;

            mLinkedTaskTooltip = new LinkedTaskTooltip();
        }

        /// <summary>
        /// True only when a tracker exists, has an extension, and is in IssueTracker working mode.
        /// </summary>
        static bool ShouldShowLinkedTask(IIssueTrackerExtension issueTracker)
        {
            if (issueTracker == null)
                return false;

            if (issueTracker.Extension == null)
                return false;

            return issueTracker.GetWorkingMode() == ExtensionWorkingMode.IssueTracker;
        }

        void BuildComponents()
        {
            // The popup is placed at the pointer and shifted down by DEFAULT_VERTICAL_OFFSET.
            Placement = PlacementMode.Pointer;
            VerticalOffset = DEFAULT_VERTICAL_OFFSET;

            // Runs before the content is set up, so mIssueTracker is known before the first fill.
            BuildLinkedTaskTooltip();

            mLoadingTooltip = new LoadingTooltip();

            // mContent is the popup's only child, so pointer events on whichever tooltip it shows
            // count as being in the tooltip.
            mContent = new ContentControl();
            Child = mContent;

            EventExceptionsCatcher.SetPointerPressedEvent(
                mShape,
                OnShapePointerPressed,
                mEventsTranslator);

            EventExceptionsCatcher.SetPointerEnteredEvent(
                mShape,
                OnShapePointerEntered,
                mEventsTranslator);

            EventExceptionsCatcher.SetPointerExitedEvent(
                mShape,
                OnShapePointerExited,
                mEventsTranslator);

            EventExceptionsCatcher.SetPointerEnteredEvent(
                mContent,
                OnTooltipPointerEntered,
                mEventsTranslator);

            EventExceptionsCatcher.SetPointerExitedEvent(
                mContent,
                OnTooltipPointerExited,
                mEventsTranslator);
        }

        ContentControl mContent;

        /// <summary>
        /// Together these two flags decide whether the delayed open and close actions go ahead.
        /// </summary>
        bool mIsPointerInShape;
        bool mIsPointerInTooltip;

        DelayedActionRunner mDelayedCalculateTooltipActionRunner;
        DelayedActionRunner mDelayedShowTooltipActionRunner;
        DelayedActionRunner mDelayedCloseTooltipActionRunner;

        ShapeTooltip mShapeTooltip;
        LinkedTaskTooltip mLinkedTaskTooltip;
        LoadingTooltip mLoadingTooltip;

        readonly BrExShape mShape;
        readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        bool mIsFillingTooltip;
        IIssueTrackerExtension mIssueTracker;

        const double DEFAULT_VERTICAL_OFFSET = 20;
    }
}
