namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
    /// <summary>
    /// A shape of the diagram as the search hands it to navigation.
    /// </summary>
    internal interface IVirtualShape
    {
        ShapeType ShapeType { get; }
    }
}
