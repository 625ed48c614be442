// Stands in for the UI framework's segmented control: a row of toggle buttons where one segment
// (or, in Any mode, several) is selected.
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;

namespace AppUiFramework.Controls
{
    public class ButtonGroup : StackPanel, IDisposable
    {
        public enum SelectionModeType
        {
            One,
            Any
        }

        public event EventHandler SelectedSegmentChanged;

        public SelectionModeType SelectionMode { get; set; }

        /// <summary>
        /// Index of the selected segment, or -1 when none is.
        /// </summary>
        public int SelectedSegment
        {
            get { return mSelectedSegment; }
            set { SelectSegment(value); }
        }

        public ButtonGroup()
        {
            Orientation = Orientation.Horizontal;
        }

        public void AddSegments(params string[] captions)
        {
            foreach (string caption in captions)
                AddSegment(caption);
        }

        public void AddSegments(params Control[] contents)
        {
            foreach (Control content in contents)
                AddSegment(content);
        }

        void AddSegment(object content)
        {
            ToggleButton button = new ToggleButton();
            button.Content = content;
            button.Click += Segment_Click;
            mSegments.Add(button);
            Children.Add(button);
        }

        public void AddClassToSegment(int segment, string styleClass)
        {
            mSegments[segment].Classes.Add(styleClass);
        }

        public void AddClassToSegment(string styleClass, int segment)
        {
            AddClassToSegment(segment, styleClass);
        }

        public void SetTooltip(string tooltip, int segment)
        {
            SetTooltip(segment, tooltip);
        }

        public void SetTooltip(int segment, string tooltip)
        {
            ToolTip.SetTip(mSegments[segment], tooltip);
        }

        public void SetButtonsMinHeight(double minHeight)
        {
            foreach (ToggleButton segment in mSegments)
                segment.MinHeight = minHeight;
        }

        public void SetButtonsPadding(Thickness padding)
        {
            foreach (ToggleButton segment in mSegments)
                segment.Padding = padding;
        }

        public void SetFontSize(double fontSize)
        {
            foreach (ToggleButton segment in mSegments)
                segment.FontSize = fontSize;
        }

        public void Dispose()
        {
            foreach (ToggleButton segment in mSegments)
                segment.Click -= Segment_Click;
        }

        void Segment_Click(object sender, RoutedEventArgs e)
        {
            int index = mSegments.IndexOf((ToggleButton)sender);

            if (SelectionMode == SelectionModeType.Any)
            {
                mSelectedSegment = mSegments[index].IsChecked == true ? index : -1;
                SelectedSegmentChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            SelectSegment(index);
        }

        void SelectSegment(int index)
        {
            for (int i = 0; i < mSegments.Count; i++)
                mSegments[i].IsChecked = i == index;

            if (mSelectedSegment == index)
                return;

            mSelectedSegment = index;
            SelectedSegmentChanged?.Invoke(this, EventArgs.Empty);
        }

        readonly List<ToggleButton> mSegments = new List<ToggleButton>();
        int mSelectedSegment = -1;
    }
}
