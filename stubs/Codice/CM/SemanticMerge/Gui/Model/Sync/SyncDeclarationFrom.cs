// Stands in for the semantic tool's pane names for syncing the panes on a declaration.
namespace Codice.CM.SemanticMerge.Gui.Model.Sync
{
    public enum SyncDeclarationFrom
    {
        Source,
        Base,
        Destination,
        Result
    }
}
