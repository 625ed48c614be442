// Stands in for the UI framework's table cell whose text is a link: a click on it tells the owner
// which row it belongs to, unless the link is disabled for that row.
using Avalonia.Media;

namespace AppUiFramework.DataGrid.CellPanels
{
    public interface IClickablePlasticTableCell
    {
        bool IsLinkDisabled { get; }
        void Click(object row);
    }

    public class ClickablePlasticTableCell<T> : PlasticTableCell, IClickablePlasticTableCell
    {
        public delegate void OnLinkClicked(T row);

        public bool IsLinkDisabled { get; }

        public ClickablePlasticTableCell(
            bool isLinkDisabled,
            string text,
            StyleType styleType,
            ColorType colorType,
            OnLinkClicked onLinkClicked)
            : base(text, styleType, colorType)
        {
            IsLinkDisabled = isLinkDisabled;
            mOnLinkClicked = onLinkClicked;
        }

        void IClickablePlasticTableCell.Click(object row)
        {
            if (IsLinkDisabled || mOnLinkClicked == null)
                return;

            mOnLinkClicked((T)row);
        }

        readonly OnLinkClicked mOnLinkClicked;
    }
}
