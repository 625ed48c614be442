// Stands in for the UI framework's filter box: typing narrows the table a moment after the last
// key, Enter applies at once and Escape clears the filter.
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

using PlasticGui;

namespace AppUiFramework
{
    public class FilterEntry : TextBox, IDisposable
    {
        protected override Type StyleKeyOverride { get { return typeof(TextBox); } }

        public FilterEntry(IFilterableTable filterableTable, Control parentView)
        {
            mFilterableTable = filterableTable;

            MinWidth = DEFAULT_WIDTH;
            Width = DEFAULT_WIDTH;

            mDelayTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(FILTER_DELAY_MS) };
            mDelayTimer.Tick += DelayTimer_Tick;

            TextChanged += FilterEntry_TextChanged;
            KeyDown += FilterEntry_KeyDown;
        }

        public string GetText()
        {
            return Text ?? string.Empty;
        }

        public Filter GetFilter()
        {
            return new Filter(GetText());
        }

        public void ApplyFilter()
        {
            mDelayTimer.Stop();
            mFilterableTable.ApplyFilter(GetFilter());
        }

        /// <summary>
        /// Empties the box without filtering again; the caller refreshes the table itself.
        /// </summary>
        public void ClearFilter()
        {
            mbIgnoreTextChange = true;
            try
            {
                Text = string.Empty;
            }
            finally
            {
                mbIgnoreTextChange = false;
            }

            mDelayTimer.Stop();
        }

        public void ClearFilterAndApplyImmediately()
        {
            ClearFilter();
            ApplyFilter();
        }

        public void SetFocus()
        {
            Focus();
        }

        /// <summary>
        /// The box grows with its text between its default and its maximum width.
        /// </summary>
        public void SetCustomMargin(Thickness margin)
        {
            Margin = margin;
        }

        public void EnableDynamicWidth()
        {
            Width = double.NaN;
            MaxWidth = MAX_DYNAMIC_WIDTH;
        }

        public void Dispose()
        {
            mDelayTimer.Stop();
            mDelayTimer.Tick -= DelayTimer_Tick;
            TextChanged -= FilterEntry_TextChanged;
            KeyDown -= FilterEntry_KeyDown;
        }

        void FilterEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (mbIgnoreTextChange)
                return;

            mDelayTimer.Stop();
            mDelayTimer.Start();
        }

        void FilterEntry_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                ClearFilterAndApplyImmediately();
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Enter)
            {
                ApplyFilter();
                e.Handled = true;
            }
        }

        void DelayTimer_Tick(object sender, EventArgs e)
        {
            Exceptions.EventExceptionsCatcher.Run(ApplyFilter);
        }

        readonly IFilterableTable mFilterableTable;
        readonly DispatcherTimer mDelayTimer;
        bool mbIgnoreTextChange;

        const int FILTER_DELAY_MS = 300;
        const double DEFAULT_WIDTH = 200;
        const double MAX_DYNAMIC_WIDTH = 400;
    }
}
