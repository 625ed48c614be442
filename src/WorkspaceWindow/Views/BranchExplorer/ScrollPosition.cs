namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    /// <summary>
    /// Where navigating to a shape leaves it: just into view, or in the middle of the view.
    /// </summary>
    internal enum ScrollPosition
    {
        Top,
        Center
    }
}
