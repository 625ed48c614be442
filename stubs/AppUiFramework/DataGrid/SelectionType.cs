// Stands in for the UI framework's selection modes of tables and trees.
namespace AppUiFramework.DataGrid
{
    public enum SelectionType
    {
        Single,
        Multiple,
        // several rows, with shift for ranges and ctrl for single rows
        Extended = Multiple
    }
}
