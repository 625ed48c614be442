// Stands in for the UI framework's text box with a drop-down of suggested values: picking one
// writes it in the box and raises SelectedIndexChanged.
using System;
using System.Threading.Tasks;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace AppUiFramework.Controls
{
    public class DropDownTextBox : TextBox
    {
        public event EventHandler SelectedIndexChanged;

        public ContextMenu DropDown { get { return mDropDown; } }

        public int SelectedIndex { get { return mSelectedIndex; } }

        protected override Type StyleKeyOverride { get { return typeof(TextBox); } }

        public DropDownTextBox(string text, ContextMenu dropDown)
        {
            Text = text;
            mDropDown = dropDown;
            ContextMenu = dropDown;
        }

        public void FillItems(string[] items)
        {
            mDropDown.Items.Clear();

            foreach (string item in items)
            {
                MenuItem menuItem = new MenuItem { Header = item };
                menuItem.Click += MenuItem_Click;
                mDropDown.Items.Add(menuItem);
            }

            mSelectedIndex = -1;
        }

        /// <summary>
        /// Fills the drop-down and picks the given value when it is one of the items; otherwise
        /// the value is only written in the box.
        /// </summary>
        public Task FillItemsAndSelectAsync(string[] items, string itemToSelect)
        {
            FillItems(items);

            int index = Array.IndexOf(items, itemToSelect);

            if (index >= 0)
                SelectItem(index);
            else
                Text = itemToSelect;

            return Task.CompletedTask;
        }

        public void SelectItem(int index)
        {
            mSelectedIndex = index;
            Text = (string)((MenuItem)mDropDown.Items[index]).Header;
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Down && e.KeyModifiers == KeyModifiers.Alt && mDropDown.ItemCount > 0)
            {
                mDropDown.Open(this);
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            SelectItem(mDropDown.Items.IndexOf(sender));
        }

        int mSelectedIndex = -1;
        readonly ContextMenu mDropDown;
    }
}
