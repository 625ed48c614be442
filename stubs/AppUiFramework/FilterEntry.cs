// Stands in for the UI framework's filter box: the text typed narrows a list or table shortly after
// the user stops typing.
using System;

using Avalonia.Controls;
using Avalonia.Threading;

using PlasticGui;

namespace AppUiFramework
{
    public class FilterEntry : TextBox, IDisposable
    {
        protected override Type StyleKeyOverride { get { return typeof(TextBox); } }

        /// <summary>
        /// The owner is the view or dialog the entry lives in.
        /// </summary>
        public FilterEntry(IFilterableTable filterableTable, object owner)
        {
            mFilterableTable = filterableTable;
            MinWidth = MIN_WIDTH;

            mTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(DELAY_MS) };
            mTimer.Tick += Timer_Tick;

            TextChanged += FilterEntry_TextChanged;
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
            mTimer.Stop();
            mFilterableTable.ApplyFilter(GetFilter());
        }

        public void ClearFilter()
        {
            Text = string.Empty;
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

        public void EnableDynamicWidth()
        {
            MinWidth = 0;
            HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Stretch;
        }

        public void Dispose()
        {
            mTimer.Stop();
            mTimer.Tick -= Timer_Tick;
            TextChanged -= FilterEntry_TextChanged;
        }

        void FilterEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            mTimer.Stop();
            mTimer.Start();
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            ApplyFilter();
        }

        readonly IFilterableTable mFilterableTable;
        readonly DispatcherTimer mTimer;

        const int DELAY_MS = 300;
        const double MIN_WIDTH = 200;
    }
}
