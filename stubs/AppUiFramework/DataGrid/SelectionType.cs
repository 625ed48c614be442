// Stands in for the UI framework's selection modes of tables and trees.
namespace AppUiFramework.DataGrid
{
    public enum SelectionType
    {
        Single,
        Multiple
    }
}
