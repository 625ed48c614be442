// Stands in for the UI framework's table cell with a check box before its icon and text; a click
// on the box tells the owner which node it belongs to and its new state.
using Avalonia.Controls.Documents;
using Avalonia.Media;

namespace AppUiFramework.DataGrid.CellPanels
{
    public class CheckablePlasticTableCell<T> : PlasticTableCell
    {
        public delegate void OnCheckBoxClicked(T node, bool isChecked);

        public bool? IsChecked { get; }
        public OnCheckBoxClicked CheckBoxClicked { get; }

        public CheckablePlasticTableCell(
            bool? isChecked,
            string text,
            IImage image,
            StyleType styleType,
            ColorType colorType,
            OnCheckBoxClicked onCheckBoxClicked,
            InlineCollection inlines)
            : base(text, image, styleType, colorType, Alignment.Normal, inlines)
        {
            IsChecked = isChecked;
            CheckBoxClicked = onCheckBoxClicked;
        }
    }
}
