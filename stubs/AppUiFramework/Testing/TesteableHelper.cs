// Stands in for the UI framework's test driver: it acts on controls as a user would, on the UI
// thread, from the test's thread or from the UI thread itself.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;

namespace AppUiFramework.Testing
{
    public class TesteableHelper
    {
        public void ChangeEntry(TextBox entry, string text)
        {
            RunOnUi(() => entry.Text = text);
        }

        public void ClickButton(Button button)
        {
            RunOnUi(() =>
            {
                if (button.IsEffectivelyEnabled)
                    button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            });
        }

        public string GetTextFieldValue(TextBox textBox)
        {
            string result = null;
            RunOnUi(() => result = textBox.Text);
            return result;
        }

        public bool IsEnabled(Control control)
        {
            bool result = false;
            RunOnUi(() => result = control.IsEffectivelyEnabled);
            return result;
        }

        public bool IsVisible(Control control)
        {
            bool result = false;
            RunOnUi(() => result = control.IsEffectivelyVisible);
            return result;
        }

        public bool IsFilled(ComboBox comboBox)
        {
            bool result = false;
            RunOnUi(() => result = comboBox.ItemCount > 0);
            return result;
        }

        /// <summary>
        /// Picks the entry that shows the given text; none is picked when no entry shows it.
        /// </summary>
        public void SelectComboOption(string text, ComboBox comboBox)
        {
            RunOnUi(() =>
            {
                foreach (object item in comboBox.Items)
                {
                    if (GetItemText(comboBox, item) == text)
                        comboBox.SelectedItem = item;
                }
            });
        }

        public string GetSelectedComboBoxEntryText(ComboBox comboBox)
        {
            string result = null;
            RunOnUi(() => result = comboBox.SelectedItem == null ?
                null : GetItemText(comboBox, comboBox.SelectedItem));
            return result;
        }

        public string GetWindowTitle(Window window)
        {
            string result = null;
            RunOnUi(() => result = window.Title);
            return result;
        }

        public void Close(Window window)
        {
            RunOnUi(() => window.Close());
        }

        public void ClickTabStripItem(TabStripItem item)
        {
            RunOnUi(() => item.IsSelected = true);
        }

        public void WaitForControlToBeEnabled(Control control, string controlName)
        {
            WaitFor(() => IsEnabled(control), controlName + " was not enabled in time");
        }

        public int GetTableRowCount(TreeDataGrid table)
        {
            int result = 0;
            RunOnUi(() => result = table.Rows.Count);
            return result;
        }

        /// <summary>
        /// The first row whose cell in the column with the given header shows the text, or -1.
        /// </summary>
        public int GetRowIndex(TreeDataGrid table, string text, string columnHeader)
        {
            int result = -1;
            RunOnUi(() =>
            {
                int columnIndex = table.Columns.ToList().FindIndex(
                    column => GetText(column.Header) == columnHeader);

                if (columnIndex < 0)
                    return;

                for (int rowIndex = 0; rowIndex < table.Rows.Count && result < 0; rowIndex++)
                {
                    if (GetCellText(table, columnIndex, rowIndex) == text)
                        result = rowIndex;
                }
            });
            return result;
        }

        public void SelectRow(TreeDataGrid table, int rowIndex)
        {
            RunOnUi(() =>
            {
                table.RowSelection.Clear();
                table.RowSelection.Select(table.Rows.RowIndexToModelIndex(rowIndex));
            });
        }

        /// <summary>
        /// Types the text in a filter box and applies it at once, as Enter does.
        /// </summary>
        public static void SetFilterText(FilterEntry filterEntry, string text)
        {
            RunOnUi(() =>
            {
                filterEntry.Text = text;
                filterEntry.ApplyFilter();
            });
        }

        /// <summary>
        /// Waits for a dialog of the given type to be on screen and returns the last one opened.
        /// </summary>
        public static T GetActiveTypedObject<T>()
        {
            T result = default(T);
            WaitFor(() =>
            {
                RunOnUi(() => result = PlasticDialog.OpenDialogs.OfType<T>().LastOrDefault());
                return result != null;
            }, "No " + typeof(T).Name + " on screen");
            return result;
        }

        static string GetCellText(TreeDataGrid table, int columnIndex, int rowIndex)
        {
            ICell cell = table.Rows.RealizeCell(table.Columns[columnIndex], columnIndex, rowIndex);

            try
            {
                TemplateCell templateCell = cell as TemplateCell;

                if (templateCell == null)
                    return GetText(cell.Value);

                return GetText(templateCell.GetCellTemplate(table).Build(templateCell.Value));
            }
            finally
            {
                table.Rows.UnrealizeCell(cell, columnIndex, rowIndex);
            }
        }

        /// <summary>
        /// The text shown by a string or a control: the texts of its text blocks, one after
        /// another.
        /// </summary>
        static string GetText(object content)
        {
            if (content is string text)
                return text;

            Control control = content as Control;

            if (control == null)
                return content?.ToString();

            IEnumerable<TextBlock> textBlocks = control.GetSelfAndLogicalDescendants().OfType<TextBlock>();
            return string.Concat(textBlocks.Select(textBlock => textBlock.Text));
        }

        static string GetItemText(ItemsControl itemsControl, object item)
        {
            if (itemsControl.DisplayMemberBinding == null)
                return GetText(item);

            TextBlock textBlock = new TextBlock { DataContext = item };
            textBlock.Bind(TextBlock.TextProperty, itemsControl.DisplayMemberBinding);
            return textBlock.Text;
        }

        static void WaitFor(Func<bool> condition, string timeoutMessage)
        {
            Stopwatch watch = Stopwatch.StartNew();

            while (!condition())
            {
                if (watch.ElapsedMilliseconds > TIMEOUT_MS)
                    throw new TimeoutException(timeoutMessage);

                Thread.Sleep(SLEEP_INTERVAL);
            }
        }

        static void RunOnUi(Action action)
        {
            if (Dispatcher.UIThread.CheckAccess())
            {
                action();
                return;
            }

            Dispatcher.UIThread.Invoke(action);
        }

        const int TIMEOUT_MS = 15000;
        const int SLEEP_INTERVAL = 100;
    }
}
