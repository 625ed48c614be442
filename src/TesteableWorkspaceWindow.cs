/*
 * Lets GUI tests drive and inspect the workspace window. Tests can switch sidebar views, filter
 * them, check progress panels and edit the in-memory client configuration. Reads of window state
 * run inside the delegate passed to GUIActionRunner.RunGuiAction, and the result comes back
 * through a captured local. Methods that switch views click the tab found by GetSidebarItem and
 * then poll GetTypedActiveView until the wanted panel type is the sidebar's current view; some
 * also wait for that view's refresh button to be enabled. The polling helpers sleep before every
 * read and throw once their limit is passed, so a view that never appears shows up as an
 * exception, not as a null.
 */
using System;
using System.Threading;

using GuiTest.Interfaces.Plastic;

using Codice.Client.Common;
using Avalonia.Controls.Primitives;
using Avalonia.Controls;
using Avalonia.Input;

using PlasticGui;

using AppUiFramework;
using AppUiFramework.Testing;

using PlasticAvalonia.WorkspaceWindow.ExplorerDialogs;
using PlasticAvalonia.WorkspaceWindow.Sidebar;
using PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer;
using PlasticAvalonia.WorkspaceWindow.Views.Items;
using PlasticAvalonia.WorkspaceWindow.Views.Merge;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges;
using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Attributes;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Branches;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Changesets;
using PlasticAvalonia.WorkspaceWindow.Views.QueryViews.Labels;
using PlasticAvalonia.WorkspaceWindow.Views.Update;

namespace PlasticAvalonia
{
  internal class TesteableWorkspaceWindow : ITesteableWorkspaceWindow
  {
    internal TesteableWorkspaceWindow(PlasticWindow plasticWindow)
    {
      mPlasticWindow = plasticWindow;
      // Each instance creates its own TesteableHelper, which does the clicks, waits, visibility
      // checks and closing used below.
      mHelper = new TesteableHelper();
    }

    public string GetWindowTitle()
    {
      return mHelper.GetWindowTitle(mPlasticWindow);
    }

    public bool IsFocused()
    {
      bool bIsFocused = false;

      // The delegate sets the flag. If the delegate has not run by the time RunGuiAction returns,
      // the method returns false.
      GUIActionRunner.RunGuiAction(delegate
      {
        bIsFocused = mPlasticWindow.IsFocused;
      });

      return bIsFocused;
    }

    public void FilterView(string filterText)
    {
      // Only the Branches, Changesets and Labels views are handled here; with any other active
      // view the call does nothing. Each branch calls GetTypedActiveView again, which sleeps at
      // least 100 ms and reads the current view once more before setting the text.
      Panel activeView = GetActiveView();

      if (activeView is BranchesView)
      {
        TesteableHelper.SetFilterText(
          GetTypedActiveView<BranchesView>().FilterEntry,
          filterText);
        return;
      }

      if (activeView is ChangesetsView)
      {
        TesteableHelper.SetFilterText(
          GetTypedActiveView<ChangesetsView>().FilterEntry,
          filterText);
        return;
      }

      if (activeView is LabelsView)
      {
        TesteableHelper.SetFilterText(
          GetTypedActiveView<LabelsView>().FilterEntry,
          filterText);
        return;
      }
    }

    public void Close()
    {
      mHelper.Close(mPlasticWindow);
    }

    public bool IsPendingChangesActiveView()
    {
      return (GetActiveView() is PendingChangesView);
    }

    public bool IsMergeActiveView()
    {
      return (GetActiveView() is MergeView);
    }

    public bool IsMergeViewButtonVisible()
    {
      // This checks presence, not a visibility flag: it is true when the sidebar tab strip holds
      // any item whose SidebarItem has ViewType.MergeView.
      return GetSidebarItem(
        mPlasticWindow, ViewType.MergeView)!=null;
    }

    public void ShowItemsView()
    {
      TabStripItem item = GetSidebarItem(mPlasticWindow, ViewType.ItemsView);

      mHelper.ClickTabStripItem(item);

      // The returned view is discarded. The call only blocks until ItemsView is the current view,
      // and throws after 150 failed reads, about 15 seconds.
      GetTypedActiveView<ItemsView>();
    }

    public void ShowPendingChangesView()
    {
      TabStripItem item = GetSidebarItem(mPlasticWindow, ViewType.PendingChangesView);

      mHelper.ClickTabStripItem(item);

      var pendingChangesView = GetTypedActiveView<PendingChangesView>();
      // Besides the view switch, this also waits until the view's RefreshButton is enabled. The
      // Changesets, Branches, Labels and Attributes views do the same; the Items, Branch Explorer
      // and Merge views wait only for the switch.
      mHelper.WaitForControlToBeEnabled(pendingChangesView.RefreshButton, "PendingChanges view refresh button");
    }

    public void ShowBranchExplorerView()
    {
      TabStripItem item = GetSidebarItem(mPlasticWindow, ViewType.BranchExplorer);

      mHelper.ClickTabStripItem(item);

      GetTypedActiveView<BranchExplorerView>();
    }

    public void ShowChangesetsView()
    {
      TabStripItem item = GetSidebarItem(mPlasticWindow, ViewType.ChangesetsView);

      mHelper.ClickTabStripItem(item);

      var changesetsView = GetTypedActiveView<ChangesetsView>();
      mHelper.WaitForControlToBeEnabled(changesetsView.RefreshButton, "Changesets view refresh button");
    }

    public void ShowBranchesView()
    {
      TabStripItem item = GetSidebarItem(mPlasticWindow, ViewType.BranchesView);

      mHelper.ClickTabStripItem(item);

      var branchesView = GetTypedActiveView<BranchesView>();
      mHelper.WaitForControlToBeEnabled(branchesView.RefreshButton, "Branches view refresh button");
    }

    public void ShowLabelsView()
    {
      TabStripItem item = GetSidebarItem(mPlasticWindow, ViewType.LabelsView);

      mHelper.ClickTabStripItem(item);

      var labelsView = GetTypedActiveView<LabelsView>();
      mHelper.WaitForControlToBeEnabled(labelsView.RefreshButton, "Labels view refresh button");
    }

    public void ShowAttributesView()
    {
      TabStripItem item = GetSidebarItem(mPlasticWindow, ViewType.AttributesView);

      mHelper.ClickTabStripItem(item);

      var attributesView = GetTypedActiveView<AttributesView>();
      mHelper.WaitForControlToBeEnabled(attributesView.RefreshButton, "Attributes view refresh button");
    }

    public void ShowMergeView()
    {
      TabStripItem item = GetSidebarItem(
          mPlasticWindow, ViewType.MergeView);

      mHelper.ClickTabStripItem(item);

      GetTypedActiveView<MergeView>();
    }

    public ITesteableItemsView GetTesteableItemsView()
    {
      ShowItemsView();

      return null;
    }

    public ITesteablePendingChangesView GetTesteablePendingChangesView()
    {
      ShowPendingChangesView();

      return null;
    }

    public ITesteableBranchesView GetTesteableBranchesView()
    {
      ShowBranchesView();

      return null;
    }

    public ITesteableBranchExplorerView GetTesteableBranchExplorerView()
    {
      ShowBranchExplorerView();

      return null;
    }

    public ITesteableChangesetsView GetTesteableChangesetsView()
    {
      ShowChangesetsView();

      return null;
    }

    public ITesteableLabelsView GetTesteableLabelsView()
    {
      ShowLabelsView();

      return null;
    }

    public ITesteableAttributesView GetTesteableAttributesView()
    {
      ShowAttributesView();

      return null;
    }

    public ITesteableMergeView GetTesteableMergeView()
    {
      ShowMergeView();

      // ShowMergeView has already waited for a MergeView, so this loop normally ends at once.
      // Otherwise it checks again every SLEEP_INTERVAL and throws once the added-up wait exceeds
      // MAX_SLEEP: after 50 sleeps iTime is 5000, which is still allowed, and the 51st sleep makes
      // it 5100 and throws.
      int iTime = 0;
      MergeView mergeView = GetActiveView() as MergeView;

      while (mergeView == null)
      {
        Thread.Sleep(SLEEP_INTERVAL);

        iTime += SLEEP_INTERVAL;
        if (iTime > MAX_SLEEP)
          throw new Exception("Time exceeded to get MergeView.");

        mergeView = GetActiveView() as MergeView;
      }

      return null;
    }

    public ITesteableDiffWindow GetDiffWindow(string expectedTitle)
    {
      return null;
    }

    public ITesteableNewNameDialog GetTesteableNewNameDialog()
    {
      return null;
    }

    public ITesteablePendingChangesOptionsDialog GetTesteablePendingChangesOptionsDialog()
    {
      return null;
    }

    public ITesteableCreateBranchDialog GetTesteableCreateBranchDialog()
    {
      return null;
    }

    public ITesteableRenameBranchDialog GetTesteableRenameBranchDialog()
    {
      return null;
    }

    public ITesteableCreateLabelDialog GetTesteableCreateLabelDialog()
    {
      return null;
    }

    public ITesteableRenameLabelDialog GetTesteableRenameLabelDialog()
    {
      return null;
    }

    public ITesteableLabelChangesetDialog GetTesteableLabelChangesetDialog()
    {
      return null;
    }

    public ITesteableUpdateReportDialog GetTesteableUpdateResultsDialog()
    {
      return null;
    }

    public ITesteableSwitchWarningDialog GetTesteableSwitchWarningDialog()
    {
      return null;
    }

    public ITesteableDependenciesDialog GetTesteableDependenciesDialog()
    {
      return null;
    }

    public ITesteableCheckinMergeNeededDialog GetTesteableCheckinMergeNeededDialog()
    {
      return null;
    }

    public ITesteableFilterRulesConfirmationDialog GetTesteableFilterRulesConfirmationDialog()
    {
      return null;
    }

    public ITesteableSearchMatchesDialog GetTesteableSearchMatchesDialog()
    {
      return null;
    }

    public ITesteableAttributeDataDialog GetTesteableAttributeDataDialog()
    {
      return null;
    }

    public ITesteablePlasticAlert GetTesteablePlasticAlert(string message)
    {
      return TesteablePlasticAlert.GetTesteablePlasticAlert(message);
    }

    public ITesteableWorkspaceInfoBar GetTesteableWorkspaceInfoBar()
    {
      return null;
    }

    public bool IsCheckinProgressPanelVisible()
    {
      // GetTypedActiveProgressPanel throws when no CheckinProgressPanel appears within its
      // retries. So false here only means the panel was found and mHelper.IsVisible returned false
      // for it.
      return mHelper.IsVisible(GetTypedActiveProgressPanel<CheckinProgressPanel>());
    }

    public bool IsUpdateProgressPanelVisible()
    {
      return mHelper.IsVisible(GetTypedActiveProgressPanel<UpdateProgressPanel>());
    }

    /// <summary>
    /// We cannot use <see cref="IsCheckinProgressPanelVisible"/> or
    /// <see cref="IsUpdateProgressPanelVisible"/> because it is not possible
    /// to reference the method <see cref="GetTypedActiveProgressPanel{T}"/> that
    /// throws an exception if the progress panel is not found, i.e: 
    /// ` Unable to find a CheckinProgressPanel progress panel. null was found instead.`
    /// </summary>
    public bool HasActiveProgressPanel()
    {
      bool bHasActiveProgressPanel = false;

      GUIActionRunner.RunGuiAction(delegate
      {
        // This asks the workspace view whether an operation is in progress instead of reading
        // ProgressPanel, so there is no polling and no exception when no panel exists.
        bHasActiveProgressPanel = mPlasticWindow.WorkspacePanel.WorkspaceView.IsOperationInProgress();
      });

      return bHasActiveProgressPanel;
    }

    public void ClickCheckinProgressCancelButton()
    {
      // Waits, up to the progress-panel retry limit, for a checkin panel to be current, and only
      // then clicks its cancel button.
      CheckinProgressPanel panel = GetTypedActiveProgressPanel<CheckinProgressPanel>();

      mHelper.ClickButton(panel.CancelButton);
    }

    public ITesteableReplicationProgressPanel GetTesteableReplicationProgressPanel()
    {
      return null;
    }

    public void SetSwitchAction(string action)
    {
      // Sets the value on the configuration data returned by ClientConfig.Get(); nothing in this
      // method saves it.
      ClientConfig.Get().GetClientConfigData().PendingChangesOnSwitchAction = action;
    }

    public void SetCustomMergeTool(string customMergeToolCommand)
    {
      // Replaces every configured merge tool with a single entry. That entry matches any extension
      // ("*") for text revisions and runs only the given command.
      var mergeToolData = new MergeToolData();

      mergeToolData.FileExtensions = "*";
      mergeToolData.FileType = Codice.CM.Common.EnumRevisionType.Text;
      mergeToolData.Tools = new string[] { customMergeToolCommand };

      ClientConfig.Get().GetClientConfigData().MergeTools = new MergeToolData[] { mergeToolData };
    }

    public void ClearChangesetGuidResolverCache()
    {
      ChangesetGuidResolverProvider.Set(null);
    }

    public void ReloadClientConf()
    {
      ClientConfig.Reset();
    }

    public void ConfigureIssueTrackerExtensionPath(
        string dllExtensionPath)
    {
      ExtensionConfig issueTrackerConfig = new ExtensionConfig();
      issueTrackerConfig.AssemblyFile = dllExtensionPath;

      // The Extensions array is replaced, not appended to. After this call exactly one extension
      // is configured, pointing at dllExtensionPath.
      ClientConfig.Get().GetClientConfigData().Extensions = new ExtensionConfig[]
        { issueTrackerConfig };
    }

    public string[] GetIssueTrackerExtensionsAssemblyPaths()
    {
      ExtensionConfig[] extensions =
        ClientConfig.Get().GetClientConfigData().Extensions;

      // The paths keep the order of the Extensions array. An empty array gives an empty result,
      // and a null Extensions makes the Length read throw.
      string[] extensionAssemblyPaths = new string[extensions.Length];

      for (int i = 0; i < extensions.Length; i++)
        extensionAssemblyPaths[i] = extensions[i].AssemblyFile;

      return extensionAssemblyPaths;
    }

    public void ClickSwitchWorkspaceButton()
    {
    }

    public ITesteableReplicationDialog GetTesteableReplicationDialog()
    {
      return null;
    }

    public ITesteableServerExplorerDialog GetTesteableServerExplorerDialog()
    {
      return null;
    }

    public ITesteableRepositoryExplorerDialog GetTesteableRepositoryExplorerDialog()
    {
      // Looks up the active RepositoryExplorerDialog through TesteableHelper and wraps it in a
      // TesteableRepositoryExplorerDialog.
      return new TesteableRepositoryExplorerDialog(
        TesteableHelper.GetActiveTypedObject<RepositoryExplorerDialog>());
    }

    public ITesteableBranchExplorerDialog GetTesteableBranchExplorerDialog()
    {
      return null;
    }

    public ITesteableChangesetExplorerDialog GetTesteableChangesetExplorerDialog()
    {
      return null;
    }

    public ITesteableCreateXlinkDialog GetTesteableCreateXlinkDialog()
    {
      return null;
    }

    public ITesteableAddRuleDialog GetTesteableAddRuleDialog()
    {
      return null;
    }

    public ITesteableSelectTasksToBeLinkedDialog GetTesteableSelectTasksToBeLinkedDialog()
    {
      return null;
    }

    public ITesteableMoveChangesetsToBranchDialog GetTesteableMoveChangesetsToBranchDialog()
    {
      return null;
    }

    /// <summary>
    /// Always sleeps SLEEP_INTERVAL before each read, so even a view that is already active costs
    /// 100 ms. The counter is checked before the read: reads 1 to 150 happen with iRetry 0 to 149.
    /// On the 151st pass iRetry is 150, and the method throws about 15.1 s after the call, naming
    /// the type of the last view it saw.
    /// </summary>
    T GetTypedActiveView<T>() where T : Panel
    {
      Panel view = null;

      int iRetry = 0;

      do
      {
        Thread.Sleep(SLEEP_INTERVAL);

        if (iRetry++ >= MAX_RETRIES)
          throw new Exception(string.Format(
            "Unable to find a {0} view. {1} was found instead.",
            typeof(T),
            view?.GetType()));

        view = GetActiveView();
      } while (!(view is T));

      return (T)view;
    }

    /// <summary>
    /// Returns the sidebar's CurrentView as a Panel, or null if there is none. GetTypedActiveView
    /// treats null like a wrong type and keeps polling.
    /// </summary>
    Panel GetActiveView()
    {
      Panel currentView = null;

      GUIActionRunner.RunGuiAction(delegate
      {
        currentView = mPlasticWindow.WorkspacePanel.WorkspaceView.Sidebar.CurrentView;
      });

      return currentView;
    }

    /// <summary>
    /// Uses the same retry scheme as GetTypedActiveView, but reads the workspace view's
    /// ProgressPanel. A panel of another type, or no panel, keeps the loop going until the limit.
    /// </summary>
    T GetTypedActiveProgressPanel<T>() where T : Panel
    {
      Panel progressPanel = null;

      int iRetry = 0;

      do
      {
        Thread.Sleep(SLEEP_INTERVAL);

        if (iRetry++ >= MAX_RETRIES)
          throw new Exception(string.Format(
            "Unable to find a {0} progress panel. {1} was found instead.",
            typeof(T),
            progressPanel?.GetType()));

        progressPanel = GetActiveProgressPanel();
      } while (!(progressPanel is T));

      return (T)progressPanel;
    }

    Panel GetActiveProgressPanel()
    {
      Panel currentProgressPanel = null;

      GUIActionRunner.RunGuiAction(delegate
      {
        currentProgressPanel = mPlasticWindow.WorkspacePanel.WorkspaceView.ProgressPanel;
      });

      return currentProgressPanel;
    }

    static TabStripItem GetSidebarItem(
        PlasticWindow plasticWindow, ViewType viewType)
    {
      // Each item's Content is expected to be a SidebarItem, and the cast throws if it is not.
      TabStripItem result = null;

      GUIActionRunner.RunGuiAction(delegate
      {
        // The loop does not stop at a match, so if several tabs share the view type the last one
        // wins. With no match the result stays null.
        foreach (TabStripItem item in plasticWindow.WorkspacePanel.WorkspaceView.Sidebar.TabStrip.ItemsSource)
        {
          SidebarItem sidebarItem = (SidebarItem)item.Content;

          if (sidebarItem.ViewType == viewType)
            result = item;
        }
      });

      return result;
    }

    readonly TesteableHelper mHelper;
    readonly PlasticWindow mPlasticWindow;

    /// <summary>
    /// The pause in milliseconds between polls, used by both retry loops and by the MergeView wait.
    /// </summary>
    const int SLEEP_INTERVAL = 100;
    /// <summary>
    /// At 100 ms per poll, 150 retries give GetTypedActiveView and GetTypedActiveProgressPanel a
    /// limit of about 15 seconds.
    /// </summary>
    const int MAX_RETRIES = 150;
    /// <summary>
    /// The total wait in milliseconds allowed by the MergeView loop in GetTesteableMergeView.
    /// </summary>
    const int MAX_SLEEP = 5000;
  }
}
