// Stands in for the GUI test kit's driver interface of the workspace window, and the driver
// interfaces of the views and dialogs it hands out.
namespace GuiTest.Interfaces.Plastic
{
    public interface ITesteableWorkspaceWindow
    {
        string GetWindowTitle();
        ITesteablePlasticAlert GetTesteablePlasticAlert(string message);
        ITesteableRepositoryExplorerDialog GetTesteableRepositoryExplorerDialog();
    }

    public interface ITesteableItemsView
    {
    }

    public interface ITesteablePendingChangesView
    {
    }

    public interface ITesteableBranchesView
    {
    }

    public interface ITesteableBranchExplorerView
    {
    }

    public interface ITesteableChangesetsView
    {
    }

    public interface ITesteableLabelsView
    {
    }

    public interface ITesteableAttributesView
    {
    }

    public interface ITesteableMergeView
    {
    }

    public interface ITesteableDiffWindow
    {
    }

    public interface ITesteableNewNameDialog
    {
    }

    public interface ITesteablePendingChangesOptionsDialog
    {
    }

    public interface ITesteableCreateBranchDialog
    {
    }

    public interface ITesteableRenameBranchDialog
    {
    }

    public interface ITesteableCreateLabelDialog
    {
    }

    public interface ITesteableRenameLabelDialog
    {
    }

    public interface ITesteableLabelChangesetDialog
    {
    }

    public interface ITesteableUpdateReportDialog
    {
    }

    public interface ITesteableSwitchWarningDialog
    {
    }

    public interface ITesteableDependenciesDialog
    {
    }

    public interface ITesteableCheckinMergeNeededDialog
    {
    }

    public interface ITesteableFilterRulesConfirmationDialog
    {
    }

    public interface ITesteableSearchMatchesDialog
    {
    }

    public interface ITesteableAttributeDataDialog
    {
    }

    public interface ITesteableWorkspaceInfoBar
    {
    }

    public interface ITesteableReplicationProgressPanel
    {
    }

    public interface ITesteableReplicationDialog
    {
    }

    public interface ITesteableServerExplorerDialog
    {
    }

    public interface ITesteableBranchExplorerDialog
    {
    }

    public interface ITesteableChangesetExplorerDialog
    {
    }

    public interface ITesteableCreateXlinkDialog
    {
    }

    public interface ITesteableAddRuleDialog
    {
    }

    public interface ITesteableSelectTasksToBeLinkedDialog
    {
    }

    public interface ITesteableMoveChangesetsToBranchDialog
    {
    }
}
