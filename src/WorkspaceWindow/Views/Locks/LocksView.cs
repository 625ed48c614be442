/*
 * A docked side view that lists a repository's locks. It has a header, Release, Remove and
 * Configure-rules buttons, a filter entry, and a content panel that swaps between the locks list,
 * an empty-state panel and an error panel. FillLocksTable drives the filling: the view passes
 * itself as the content-view switcher and calls FillTable on construction, on Refresh and after a
 * repository change. A selection change re-evaluates which operations the selected lock statuses
 * allow and enables the buttons to match. The same ILockMenuOperations implementation backs the
 * context menu. Dispose detaches handlers, unregisters the view and disposes the header, list and
 * menu.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Locks;
using PlasticGui.WorkspaceWindow.QueryViews;
using PlasticGui.Help.Actions;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Help;

using PlasticAvalonia.WorkspaceWindow.Views.Details;

namespace PlasticAvalonia.WorkspaceWindow.Views.Locks
{
    internal class LocksView : DockPanel,
        IRefreshableView,
        FillLocksTable.IShowContentView,
        LocksList.ISelectionChangedListener,
        ILockMenuOperations,
        IHelpView,
        IGetFilter,
        IDisposable
    {
        internal Panel ContentPanel { get { return mContentPanel; } }
        internal EmptyStatePanel EmptyStatePanel { get { return mEmptyStatePanel; } }
        internal ErrorPanel ErrorPanel { get { return mErrorPanel; } }
        internal LocksList LocksList { get { return mLocksList; } }
        internal Button CloseButton { get { return mHeader.CloseButton; } }
        internal FilterEntry FilterEntry { get { return mFilterEntry; } }
        internal ContextMenu Menu { get { return mLocksViewMenu.Menu; } }
        internal Button HelpButton { get { return mHelpButton; } }
        internal HelpPanel HelpPanel { get { return mHelpPanel; } }
        internal ILockMenuOperations Operations { get { return this; } }

        /// <summary>
        /// Order matters here. The menu and FillLocksTable must exist before BuildComponents,
        /// because LocksList receives the menu and FillLocksTable's ShowContentOrEmptyStatePanel
        /// callback. Refresh runs last because it needs the list and the progress controls built
        /// there.
        /// </summary>
        internal LocksView(
            RepositorySpec repSpec,
            Ui.NotifyStatusBar notifyStatusBar,
            IRefreshView refreshView,
            Action onOpenAction,
            Action onCloseAction,
            Action<LocksView> unregisterViewAction,
            HelpPanel helpPanel,
            bool showTopSeparator)
        {
            mRepSpec = repSpec;
            mRefreshView = refreshView;
            mOnOpenAction = onOpenAction;
            mOnCloseAction = onCloseAction;
            mUnregisterViewAction = unregisterViewAction;
            mHelpPanel = helpPanel;
            mLocksViewMenu = new LocksViewMenu(this);
            mGuiHelp = GuiHelp.ForPlastic();

            mFillLocksTable = new FillLocksTable(this, this);

            BuildComponents(repSpec, notifyStatusBar, showTopSeparator);

            Refresh();
        }

        public void Dispose()
        {
            // Handlers are detached through the same catcher that attached them in BuildComponents
            // and CreateButtonsArea.
            mEventExceptionsCatcher.UnsetClickEvent(
                mConfigureLockRulesButton, ConfigureLockRulesButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mReleaseLocksButton, ReleaseLocksButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mRemoveLocksButton, RemoveLocksButton_Click);

            // Hands this view to the unregister callback, if one was supplied.
            if (mUnregisterViewAction != null)
                mUnregisterViewAction(this);

            // The help button exists only when a help panel was supplied, hence the null check.
            if (mHelpButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(
                    mHelpButton, HelpButton_Click);

            mHeader.Dispose();
            mLocksList.Dispose();
            mLocksViewMenu.Dispose();
        }

        /// <summary>
        /// Delegates to FillLocksTable, which was given this view as its IShowContentView and picks
        /// the visible panel through the methods below; progress goes through mProgressControls.
        /// </summary>
        public void Refresh()
        {
            mFillLocksTable.FillTable(mRepSpec, mLocksList, mProgressControls);
        }

        /// <summary>
        /// Switching repositories calls the previous unregister callback with this view before
        /// replacing it. The list is then pointed at the new repository and the table is refilled.
        /// </summary>
        internal void UpdateRepSpec(
            RepositorySpec repSpec, Action<LocksView> unregisterViewAction)
        {
            if (mUnregisterViewAction != null)
                mUnregisterViewAction(this);

            mRepSpec = repSpec;
            mUnregisterViewAction = unregisterViewAction;

            mLocksList.UpdateRepSpec(mRepSpec);

            Refresh();
        }

        void FillLocksTable.IShowContentView.ShowEmptyStatePanel(string explanationText)
        {
            // The empty-state and error panels are created on first use and reused afterwards;
            // only their text changes between calls.
            if (mEmptyStatePanel == null)
                mEmptyStatePanel = new EmptyStatePanel(PlasticImages.GetImage(PlasticImages.Name.WarningXL));

            mEmptyStatePanel.SetExplanationText(explanationText);

            ReplaceContentView(mEmptyStatePanel);
        }

        void FillLocksTable.IShowContentView.ShowErrorPanel(string errorText)
        {
            if (mErrorPanel == null)
                mErrorPanel = new ErrorPanel();

            mErrorPanel.SetErrorText(errorText);

            ReplaceContentView(mErrorPanel);
        }

        void FillLocksTable.IShowContentView.ShowContentPanel()
        {
            ReplaceContentView(mLocksList);
        }

        /// <summary>
        /// The buttons follow the selection. For example, if LockMenuUpdater returns Release but
        /// not Remove for the selected statuses, only the Release button is enabled.
        /// </summary>
        void LocksList.ISelectionChangedListener.OnSelectionChanged()
        {
            LockMenuOperations availableOperations =
                LockMenuUpdater.GetAvailableMenuOperations(((ILockMenuOperations)this).GetSelectedLocksStatus());

            mReleaseLocksButton.IsEnabled = availableOperations.HasFlag(LockMenuOperations.Release);
            mRemoveLocksButton.IsEnabled = availableOperations.HasFlag(LockMenuOperations.Remove);
        }

        /// <summary>
        /// Returns one status per selected lock, duplicates included; both the buttons and the
        /// context menu decide what to enable from this list.
        /// </summary>
        List<LockInfo.LockStatus> ILockMenuOperations.GetSelectedLocksStatus()
        {
            return mLocksList.GetSelectedLocks().Select(
                locks => locks.Status).ToList();
        }

        /// <summary>
        /// Acts on the list's selection at the moment of the call. This view, mRefreshView and the
        /// shared mProgressControls are handed to LockOperations.
        /// </summary>
        void ILockMenuOperations.ReleaseLocks()
        {
            LockOperations.ReleaseLocks(
                mRepSpec, mLocksList.GetSelectedLocks(), this, mRefreshView, mProgressControls, null);
        }

        void ILockMenuOperations.RemoveLocks()
        {
            LockOperations.RemoveLocks(
                mRepSpec, mLocksList.GetSelectedLocks(), this, mRefreshView, mProgressControls, null);
        }

        void IHelpView.ShowHelp()
        {
            // The cloud flag is read from the current repository's server, so it follows
            // UpdateRepSpec.
            PlasticGui.Help.ShowHelp.ForLocks(mGuiHelp, mHelpPanel,
                Plastic.API.IsCloud(mRepSpec.Server), true);
        }

        PlasticGui.Filter IGetFilter.Get()
        {
            return mFilterEntry.GetFilter();
        }

        void IGetFilter.Clear()
        {
            mFilterEntry.ClearFilter();
        }

        /// <summary>
        /// Button click handlers forward to the interface implementations, so buttons and the
        /// context menu share one code path.
        /// </summary>
        void HelpButton_Click(object sender, EventArgs args)
        {
            ((IHelpView)this).ShowHelp();
        }

        void ConfigureLockRulesButton_Click(object sender, EventArgs args)
        {
            // Reads mRepSpec when clicked, so it uses the server of the repository set most
            // recently.
            OpenConfigureLockRulesPage.Run(mRepSpec.Server);
        }

        void ReleaseLocksButton_Click(object sender, EventArgs args)
        {
            ((ILockMenuOperations)this).ReleaseLocks();
        }

        void RemoveLocksButton_Click(object sender, EventArgs args)
        {
            ((ILockMenuOperations)this).RemoveLocks();
        }

        /// <summary>
        /// If the target is already shown, nothing is removed and re-added. Otherwise the panel is
        /// cleared first, so it always holds exactly one child.
        /// </summary>
        void ReplaceContentView(Control newContent)
        {
            if (mContentPanel.Children.Contains(newContent))
                return;

            mContentPanel.Children.Clear();
            mContentPanel.Children.Add(newContent);
        }

        void BuildComponents(
            RepositorySpec repSpec,
            Ui.NotifyStatusBar notifyStatusBar,
            bool showTopSeparator)
        {
            // The optional separator is docked at the top and added before the other children, so
            // it sits above the header.
            if (showTopSeparator)
            {
                Control topSeparator = AppUiFramework.ControlBuilder.Separators.CreateHorizontalSeparator();
                DockPanel.SetDock(topSeparator, Dock.Top);
                Children.Add(topSeparator);
            }

            // The list receives the context menu, this view as its selection listener, and
            // FillLocksTable's callback for choosing between the content and the empty state.
            mLocksList = new LocksList(
                repSpec,
                mLocksViewMenu,
                this,
                mFillLocksTable.ShowContentOrEmptyStatePanel);

            // mHelpButton stays null without a help panel, and the header then receives null for
            // it.
            if (mHelpPanel != null)
            {
                mHelpButton = Buttons.CreateFlatButton(
                    PlasticImages.GetImage(PlasticImages.Name.InformationCircleSmall));

                mHelpButton.Margin = new Thickness(0, 0, 5, 0);

                mEventExceptionsCatcher.SetClickEvent(mHelpButton, HelpButton_Click);
            }

            mHeader = DetailsViewHeader.CreateForSideView(
                PlasticLocalization.GetString(PlasticLocalization.Name.IncomingChangesLocksTitle),
                mOnCloseAction,
                null,
                mHelpButton,
                false);

            Control buttonsArea = CreateButtonsArea();
            Control filterArea = CreateFilterArea(mLocksList);

            // The list is placed in the content panel right away, so content exists before the
            // first Refresh.
            mContentPanel = new Panel();
            mContentPanel.Children.Add(mLocksList);

            this.AddChildren(
                new Control[] { mHeader, buttonsArea, filterArea },
                null,
                mContentPanel,
                null,
                null);

            // The progress controls need the list's overlay and the filter area, so they are
            // created after both exist; Refresh depends on them.
            mProgressControls = new Ui.ProgressControlsForViews(
                notifyStatusBar,
                mLocksList.OverlayProgressControl,
                filterArea);

            // Registers this view's help actions only when a help panel was supplied.
            mHelpPanel?.AddHelpActions(ViewType.LocksView, BuildHelpActions());
        }

        Control CreateFilterArea(IFilterableTable filterableTable)
        {
            StackPanel filterPanel = new StackPanel();

            mFilterEntry = new FilterEntry(filterableTable, this);
            mFilterEntry.Margin =
                AppUiFramework.ControlBuilder.Margin.DefaultAll;
            mFilterEntry.EnableDynamicWidth();

            filterPanel.Children.Add(mFilterEntry);
            filterPanel.Children.Add(
                AppUiFramework.ControlBuilder.Separators.CreateHorizontalSeparator());

            return filterPanel;
        }

        Control CreateButtonsArea()
        {
            DockPanel buttonsArea = new DockPanel();

            // With LastChildFill off, the last docked button keeps its natural size instead of
            // stretching over the remaining width.
            buttonsArea.LastChildFill = false;
            buttonsArea.Margin = new Thickness(5, 5, 5, 0);

            mReleaseLocksButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonReleaseLocks));

            ToolTip.SetTip(mReleaseLocksButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.ReleaseDevelopmentLocksTooltip));

            mEventExceptionsCatcher.SetClickEvent(mReleaseLocksButton, ReleaseLocksButton_Click);

            // Starts disabled and is enabled only from OnSelectionChanged once the selection
            // allows a release.
            mReleaseLocksButton.IsEnabled = false;

            mRemoveLocksButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonRemoveLocks));

            ToolTip.SetTip(mRemoveLocksButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.RemoveDevelopmentLocksTooltip));

            mEventExceptionsCatcher.SetClickEvent(mRemoveLocksButton, RemoveLocksButton_Click);

            mRemoveLocksButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            mRemoveLocksButton.IsEnabled = false;

            mConfigureLockRulesButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ButtonConfigureLockRules));

            mEventExceptionsCatcher.SetClickEvent(
                mConfigureLockRulesButton, ConfigureLockRulesButton_Click);

            buttonsArea.AddChildren(
                null,
                new Control[] { mReleaseLocksButton, mRemoveLocksButton },
                null,
                new Control[] { mConfigureLockRulesButton },
                null);

            return buttonsArea;
        }

        /// <summary>
        /// Both help actions run lazily. Configure lock rules reads mRepSpec at invocation time,
        /// and back-to-SCM calls the open action given to the constructor.
        /// </summary>
        Dictionary<HelpAction, Action> BuildHelpActions()
        {
            return new Dictionary<HelpAction, Action>
            {
                { HelpAction.LocksConfigureLockRules, () => OpenConfigureLockRulesPage.Run(mRepSpec.Server) },
                { HelpAction.LocksBackToSCM, () => mOnOpenAction() },
            };
        }

        Panel mContentPanel;
        EmptyStatePanel mEmptyStatePanel;
        ErrorPanel mErrorPanel;
        LocksList mLocksList;

        DetailsViewHeader mHeader;
        Button mHelpButton;
        Button mConfigureLockRulesButton;
        Button mReleaseLocksButton;
        Button mRemoveLocksButton;
        FilterEntry mFilterEntry;

        Ui.ProgressControlsForViews mProgressControls;
        LocksViewMenu mLocksViewMenu;

        /// <summary>
        /// Not readonly because UpdateRepSpec replaces it.
        /// </summary>
        RepositorySpec mRepSpec;

        readonly FillLocksTable mFillLocksTable;
        readonly GuiHelp mGuiHelp;
        readonly HelpPanel mHelpPanel;
        readonly Action mOnCloseAction;
        readonly Action mOnOpenAction;
        readonly IRefreshView mRefreshView;
        /// <summary>
        /// Not readonly because UpdateRepSpec swaps the callback.
        /// </summary>
        Action<LocksView> mUnregisterViewAction;

        /// <summary>
        /// One catcher per view handles every set and unset call, so handlers attached here are
        /// detached in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
