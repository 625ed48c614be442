// Stands in for the UI framework's drag and drop over a window: a panel over the content while
// something that can be dropped is dragged over it.
using System;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace AppUiFramework
{
    public class DragDropWindowDecorator : IDisposable
    {
        public DragDropWindowDecorator(
            Window window,
            Control dragDropContentPanel,
            Func<DragEventArgs, bool> canDrop,
            Action<DragEventArgs> onDragEnter,
            Action<DragEventArgs> onDrop)
        {
            mWindow = window;
            mPanel = dragDropContentPanel;
            mCanDrop = canDrop;
            mOnDragEnter = onDragEnter;
            mOnDrop = onDrop;

            DragDrop.SetAllowDrop(window, true);
            window.AddHandler(DragDrop.DragEnterEvent, DragEnter);
            window.AddHandler(DragDrop.DragOverEvent, DragOver);
            window.AddHandler(DragDrop.DragLeaveEvent, DragLeave);
            window.AddHandler(DragDrop.DropEvent, Drop);
        }

        public void Dispose()
        {
            mWindow.RemoveHandler(DragDrop.DragEnterEvent, DragEnter);
            mWindow.RemoveHandler(DragDrop.DragOverEvent, DragOver);
            mWindow.RemoveHandler(DragDrop.DragLeaveEvent, DragLeave);
            mWindow.RemoveHandler(DragDrop.DropEvent, Drop);
        }

        void DragEnter(object sender, DragEventArgs e)
        {
            if (!mCanDrop(e))
                return;

            mOnDragEnter(e);
            ShowPanel(true);
        }

        void DragOver(object sender, DragEventArgs e)
        {
            e.DragEffects = mCanDrop(e) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        void DragLeave(object sender, RoutedEventArgs e)
        {
            ShowPanel(false);
        }

        void Drop(object sender, DragEventArgs e)
        {
            ShowPanel(false);

            if (!mCanDrop(e))
                return;

            mOnDrop(e);
        }

        void ShowPanel(bool show)
        {
            if (mWindow.Content is Control content)
                AdornerLayer.SetAdorner(content, show ? mPanel : null);
        }

        readonly Window mWindow;
        readonly Control mPanel;
        readonly Func<DragEventArgs, bool> mCanDrop;
        readonly Action<DragEventArgs> mOnDragEnter;
        readonly Action<DragEventArgs> mOnDrop;
    }
}
