/*
 * Shows a merge explanation as a header of navigation buttons and a repository drop-down above an
 * embedded branch explorer. The constructor stores its collaborators, builds the controls, loads
 * the selected repository through UpdateSelectedRepository and then registers the branch explorer
 * with the workspace view. Dispose detaches the handlers and removes that registration. Choosing
 * another repository relabels the source, destination and base buttons and pushes that
 * repository's data into the branch explorer, and mCurrentRepositoryIndex prevents reloading the
 * same index. Every navigation handler reads the repository at the drop-down's current index.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer;

using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.EventTracking;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using PlasticGui.WorkspaceWindow.Merge;
using PlasticGui.WorkspaceWindow.MergeRequest;

using PlasticGui.WorkspaceWindow;
using PlasticAvalonia.WorkspaceWindow.Views.MergeRequest;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge.MergeExplanation
{
    /// <summary>
    /// A DockPanel whose header rows are docked to the top and whose last child, the branch
    /// explorer, fills the remaining space.
    /// </summary>
    internal class MergeExplanationPanel : DockPanel
    {
        internal BranchExplorerView BranchExplorerView
        {
            get
            {
                return mBranchExplorerView;
            }
        }

        internal Button GoToSourceButtonForTesting
        {
            get { return mGoToSourceButton; }
        }

        internal Button GoToDestinationButtonForTesting
        {
            get { return mGoToDestinationButton; }
        }

        internal List<Button> GoToBaseButtonsForTesting
        {
            get { return mGoToBaseButtons; }
        }

        /// <summary>
        /// Exposes the menu of the embedded branch explorer's viewer; it depends on
        /// mBranchExplorerView, which the constructor creates through BuildComponents.
        /// </summary>
        public BranchExplorerViewMenu BrExMenu
        {
            get { return mBranchExplorerView.BranchExplorerViewer.Menu; }
        }

        internal MergeExplanationPanel(
            IPlasticWebRestApi restApi,
            RepositorySpec repSpec,
            WorkspaceInfo wkInfo,
            PlasticWindow window,
            IViewSwitcher switcher,
            IMergeViewLauncher mergeViewLauncher,
            ExplainMergeData explainMergeData,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater)
        {
            mWindow = window;
            mSwitcher = switcher;
            mMergeViewLauncher = mergeViewLauncher;
            mWkInfo = wkInfo;
            mExplainMergeData = explainMergeData;

            // Must run before UpdateSelectedRepository, which writes to the buttons, the
            // base-button list and the drop-down created here.
            BuildComponents(
                repSpec, restApi,
                guiHelpEvents, openedCodeReviewWindows, mergeRequestWindowLauncher,
                pendingChangesUpdater, incomingChangesUpdater,
                shelvedChangesUpdater, workspaceModeNotificationUpdater);

            // Loads the initially selected repository; because mCurrentRepositoryIndex starts at
            // -1, the repeat check inside cannot skip this first load.
            UpdateSelectedRepository();

            // Registration happens after the view exists and holds data; Dispose unregisters the
            // same view with the same arguments.
            mWindow.WorkspacePanel.WorkspaceView.RegisterView(
                ViewType.BranchExplorerView,
                mBranchExplorerView,
                mBranchExplorerView);
        }

        /// <summary>
        /// Detaches, through the same mEventExceptionsCatcher, each handler that
        /// BuildContributorsHeader, BuildBaseButtons and BuildRepositoryPopupButton attached, then
        /// unregisters the branch explorer view, mirroring the constructor.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mGoToSourceButton, NavigateToSrc_Click);
        
            mEventExceptionsCatcher.UnsetClickEvent(
                mGoToDestinationButton, NavigateToDst_Click);

            foreach (Button button in mGoToBaseButtons)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    button, NavigateToBase_Click);
            }

            mEventExceptionsCatcher.UnsetSelectedIndexChangedEvent(
                mRepositoryDropDown, RepositoryDropDown_SelectedIndexChanged);

            mWindow.WorkspacePanel.WorkspaceView.UnregisterView(
                ViewType.BranchExplorerView,
                mBranchExplorerView,
                mBranchExplorerView);
        }

        /// <summary>
        /// The drop-down was filled from RepositoryExplainMergeDataList in the same order, so
        /// selected index i picks repository i; a selected index of -1 would make the list access
        /// throw.
        /// </summary>
        RepositoryExplainMergeData GetCurrentExplainMergeData()
        {
            int index = mRepositoryDropDown.SelectedIndex;
            return mExplainMergeData.RepositoryExplainMergeDataList[index];
        }

        void NavigateToSrc_Click(
            object sender,
            EventArgs e)
        {
            mBranchExplorerView.NavigateToChangeset(
                GetCurrentExplainMergeData().SrcCset);
        }

        void NavigateToDst_Click(
            object sender,
            EventArgs e)
        {
            mBranchExplorerView.NavigateToChangeset(
                GetCurrentExplainMergeData().DstCset);
        }

        /// <summary>
        /// Each base button carries its position in Tag, set in BuildBaseButtons; the button tagged
        /// 1 navigates to BaseCsets[1] of the currently selected repository. A null sender makes
        /// the handler return without navigating.
        /// </summary>
        void NavigateToBase_Click(
            object sender,
            EventArgs e)
        {
            if (sender == null)
                return;

            int index = (int)((Button)sender).Tag;

            mBranchExplorerView.NavigateToChangeset(
                GetCurrentExplainMergeData().BaseCsets[index]);
        }

        void RepositoryDropDown_SelectedIndexChanged(
            object sender, 
            EventArgs args)
        {
            UpdateSelectedRepository();
        }

        /// <summary>
        /// The selected repository's data is read before the repeat check. When the index equals
        /// mCurrentRepositoryIndex nothing is reloaded; otherwise the branch explorer receives the
        /// new data, and the header buttons are relabelled and shown or hidden to match that
        /// repository's base count.
        /// </summary>
        void UpdateSelectedRepository()
        {
            int selectedIndex = mRepositoryDropDown.SelectedIndex;
            RepositoryExplainMergeData repoData =
                mExplainMergeData.RepositoryExplainMergeDataList[selectedIndex];

            if (mCurrentRepositoryIndex == selectedIndex)
                return;

            mCurrentRepositoryIndex = selectedIndex;

            mBranchExplorerView.UpdateExplainMergeData(repoData);

            SetLabelTexts(repoData);
            SetBaseControlsVisibility(repoData);
        }

        /// <summary>
        /// Each label is the localized DynamicSelectButton format around a changeset label. Only
        /// the first BaseCsets.Count base buttons are relabelled; the rest keep their old text and
        /// are hidden by SetBaseControlsVisibility. This relies on mGoToBaseButtons, sized from
        /// GetMaxNumberOfBases, holding at least that many buttons.
        /// </summary>
        void SetLabelTexts(RepositoryExplainMergeData explainMergeData)
        {
            mGoToSourceButton.Content = PlasticLocalization.GetString(
                PlasticLocalization.Name.DynamicSelectButton,
                PlasticGui.WorkspaceWindow.Merge.MergeExplanationTextBuilder.GetChangesetLabel(
                    PlasticLocalization.Name.SourceLabel, explainMergeData.SrcCset));

            mGoToDestinationButton.Content = PlasticLocalization.GetString(
                PlasticLocalization.Name.DynamicSelectButton,
                PlasticGui.WorkspaceWindow.Merge.MergeExplanationTextBuilder.GetChangesetLabel(
                    PlasticLocalization.Name.DestinationLabel, explainMergeData.DstCset));

            for (int i = 0; i < explainMergeData.BaseCsets.Count; i++)
            {
                mGoToBaseButtons[i].Content = PlasticLocalization.GetString(
                    PlasticLocalization.Name.DynamicSelectButton,
                    PlasticGui.WorkspaceWindow.Merge.MergeExplanationTextBuilder.GetChangesetLabel(
                        PlasticLocalization.Name.BaseLabel, explainMergeData.BaseCsets[i]));
            }
        }

        /// <summary>
        /// A base button is shown only if its index is below the repository's base count: with
        /// three buttons and two bases, buttons 0 and 1 are visible and button 2 is hidden. Hidden
        /// buttons keep their click handlers.
        /// </summary>
        void SetBaseControlsVisibility(RepositoryExplainMergeData explainMergeData)
        {
            int basesCount = explainMergeData.BaseCsets.Count;

            for (int i = 0; i < mGoToBaseButtons.Count; i++)
            {
                bool isVisible = i < basesCount;
                mGoToBaseButtons[i].IsVisible = isVisible;
            }
        }

        void BuildComponents(
            RepositorySpec repSpec,
            IPlasticWebRestApi restApi,
            GuiHelpEvents guiHelpEvents,
            OpenedCodeReviewWindows openedCodeReviewWindows,
            MergeRequestWindowLauncher mergeRequestWindowLauncher,
            PendingChangesUpdater pendingChangesUpdater,
            IncomingChangesUpdater incomingChangesUpdater,
            ShelvedChangesUpdater shelvedChangesUpdater,
            IWorkspaceModeNotificationUpdater workspaceModeNotificationUpdater)
        {
            // The header and separator are docked to the top in that order. The branch explorer is
            // added last with no dock, so the DockPanel's default last-child fill gives it the
            // remaining area.
            Panel contributorsHeader = BuildContributorsHeader();
            Panel bottomSeparator = ControlBuilder.Separators.CreateHorizontalSeparator();

            // The status bar notifier targets the same BranchExplorerView view type under which
            // the constructor registers this view.
            mBranchExplorerView = new BranchExplorerView(
                restApi,
                repSpec,
                mWkInfo, mWindow, mSwitcher, mMergeViewLauncher,
                guiHelpEvents, openedCodeReviewWindows, mergeRequestWindowLauncher,
                pendingChangesUpdater, incomingChangesUpdater, shelvedChangesUpdater,
                workspaceModeNotificationUpdater,
                null,
                new Ui.NotifyStatusBar(
                    ViewType.BranchExplorerView, mWindow.WorkspacePanel.WorkspaceView),
                true);

            DockPanel.SetDock(contributorsHeader, Dock.Top);
            DockPanel.SetDock(bottomSeparator, Dock.Top);

            Children.Add(contributorsHeader);
            Children.Add(bottomSeparator);
            Children.Add(mBranchExplorerView);
        }

        Panel BuildContributorsHeader()
        {
            DockPanel result = new DockPanel();
            // Turning off last-child fill lets the drop-down, which is added last, keep its
            // natural width instead of stretching across the header.
            result.LastChildFill = false;
            result.Margin = new Avalonia.Thickness(5, 0);

            // Buttons start with the EmptyDynamicButton text, and SetLabelTexts replaces it once a
            // repository is loaded.
            mGoToSourceButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.EmptyDynamicButton));
            mGoToSourceButton.Margin = new Avalonia.Thickness(0, 0, 5, 0);
            mEventExceptionsCatcher.SetClickEvent(
                mGoToSourceButton, NavigateToSrc_Click);

            mGoToDestinationButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.EmptyDynamicButton));
            mGoToDestinationButton.Margin = new Avalonia.Thickness(0, 0, 5, 0);
            mEventExceptionsCatcher.SetClickEvent(
                mGoToDestinationButton, NavigateToDst_Click);

            mRepositoryDropDown = BuildRepositoryPopupButton();
            mRepositoryDropDown.IsReadOnly = true;
            mRepositoryDropDown.Margin = new Avalonia.Thickness(5, 4);

            // All header children dock left, so on screen they follow the Add order below: source,
            // destination, each base button, then the repository drop-down.
            DockPanel.SetDock(mRepositoryDropDown, Dock.Left);
            DockPanel.SetDock(mGoToSourceButton, Dock.Left);
            DockPanel.SetDock(mGoToDestinationButton, Dock.Left);

            result.Children.Add(mGoToSourceButton);
            result.Children.Add(mGoToDestinationButton);

            // Base buttons are placed between the destination button and the drop-down.
            BuildBaseButtons(result);

            result.Children.Add(mRepositoryDropDown);

            return result;
        }

        void BuildBaseButtons(Panel contribtorsHeader)
        {
            // The button count comes from GetMaxNumberOfBases and stays fixed for the panel's
            // lifetime; switching repositories only relabels and hides these buttons and never
            // adds or removes any.
            mGoToBaseButtons = new List<Button>();

            int maxBases = mExplainMergeData.GetMaxNumberOfBases();

            for (int i = 0; i < maxBases; i++)
            {
                Button goToBaseButton = ControlBuilder.Buttons.CreateButton(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EmptyDynamicButton));
                goToBaseButton.Margin = new Avalonia.Thickness(0, 0, 5, 0);

                mEventExceptionsCatcher.SetClickEvent(
                    goToBaseButton, NavigateToBase_Click);

                // NavigateToBase_Click reads back this loop index to pick the matching base
                // changeset.
                goToBaseButton.Tag = i;

                mGoToBaseButtons.Add(goToBaseButton);

                DockPanel.SetDock(goToBaseButton, Dock.Left);
                contribtorsHeader.Children.Add(goToBaseButton);
            }
        }

        DropDownTextBox BuildRepositoryPopupButton()
        {
            DropDownTextBox result = ControlBuilder.TextBoxes.CreateDropDownTextBox(
                string.Empty, new ContextMenu());

            // Names are taken from each entry's RepSpec in list order, so each drop-down index
            // matches the same position in RepositoryExplainMergeDataList.
            List<string> repositoryNames = new List<string>();

            foreach (RepositoryExplainMergeData repoData in
                mExplainMergeData.RepositoryExplainMergeDataList)
            {
                repositoryNames.Add(repoData.RepSpec.ToString());
            }

            // Preselects the first repository. An empty list would make repositoryNames[0] throw,
            // so at least one repository is required.
            result.FillItemsAndSelectAsync(repositoryNames.ToArray(), repositoryNames[0]);

            mEventExceptionsCatcher.SetSelectedIndexChangedEvent(
                result, RepositoryDropDown_SelectedIndexChanged);
            return result;
        }

        BranchExplorerView mBranchExplorerView;
        Button mGoToSourceButton;
        Button mGoToDestinationButton;
        List<Button> mGoToBaseButtons;
        DropDownTextBox mRepositoryDropDown;

        /// <summary>
        /// -1 means no repository has been loaded yet, so the first UpdateSelectedRepository always
        /// proceeds.
        /// </summary>
        int mCurrentRepositoryIndex = -1;

        readonly ExplainMergeData mExplainMergeData;
        PlasticWindow mWindow;
        IViewSwitcher mSwitcher;
        IMergeViewLauncher mMergeViewLauncher;
        WorkspaceInfo mWkInfo;

        /// <summary>
        /// The same instance attaches the handlers during construction and detaches them in
        /// Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
