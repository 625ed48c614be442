// Stands in for the UI framework's event wiring: every handler it attaches runs inside a catch
// that logs the exception and shows it to the user instead of letting it end the program.
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Models.TreeDataGrid;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Selection;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;

using log4net;

namespace AppUiFramework.Exceptions
{
    public class EventExceptionsCatcher
    {
        public void SetClickEvent(Button button, EventHandler<RoutedEventArgs> handler)
        {
            button.Click += Wrap(button, handler);
        }

        public void UnsetClickEvent(Button button, EventHandler<RoutedEventArgs> handler)
        {
            button.Click -= Unwrap(button, handler);
        }

        // The context menu closes before the item's action runs: an action that waits on a
        // dialog would otherwise leave the menu open over it.
        public void SetClickEvent(MenuItem menuItem, EventHandler<RoutedEventArgs> handler)
        {
            menuItem.Click += Wrap<RoutedEventArgs>(menuItem, handler, (sender, e) =>
            {
                menuItem.FindLogicalAncestorOfType<ContextMenu>()?.Close();
                handler(sender, e);
            });
        }

        // The menus unset every item, also the optional ones they did not build (as merge-to
        // without server-side merges): those have nothing to detach.
        public void UnsetClickEvent(MenuItem menuItem, EventHandler<RoutedEventArgs> handler)
        {
            if (menuItem == null)
                return;

            menuItem.Click -= Unwrap(menuItem, handler);
        }

        public void SetClickEvent(SplitButton button, EventHandler<RoutedEventArgs> handler)
        {
            button.Click += Wrap(button, handler);
        }

        public void UnsetClickEvent(SplitButton button, EventHandler<RoutedEventArgs> handler)
        {
            button.Click -= Unwrap(button, handler);
        }

        public void SetKeyDownEvent(InputElement element, EventHandler<KeyEventArgs> handler)
        {
            element.KeyDown += Wrap(element, handler);
        }

        public void UnsetKeyDownEvent(InputElement element, EventHandler<KeyEventArgs> handler)
        {
            element.KeyDown -= Unwrap(element, handler);
        }

        public void SetDoubleTappedEvent(InputElement element, EventHandler<TappedEventArgs> handler)
        {
            element.DoubleTapped += Wrap(element, handler);
        }

        public void UnsetDoubleTappedEvent(InputElement element, EventHandler<TappedEventArgs> handler)
        {
            element.DoubleTapped -= Unwrap(element, handler);
        }

        public void SetTappedEvent(InputElement element, EventHandler<TappedEventArgs> handler)
        {
            element.Tapped += Wrap(element, handler);
        }

        public void UnsetTappedEvent(InputElement element, EventHandler<TappedEventArgs> handler)
        {
            element.Tapped -= Unwrap(element, handler);
        }

        public void SetExpandedEvent(Expander expander, EventHandler<RoutedEventArgs> handler)
        {
            expander.Expanded += Wrap(expander, handler);
        }

        public void UnsetExpandedEvent(Expander expander, EventHandler<RoutedEventArgs> handler)
        {
            expander.Expanded -= Unwrap(expander, handler);
        }

        public void SetCollapsedEvent(Expander expander, EventHandler<RoutedEventArgs> handler)
        {
            expander.Collapsed += Wrap(expander, handler);
        }

        public void UnsetCollapsedEvent(Expander expander, EventHandler<RoutedEventArgs> handler)
        {
            expander.Collapsed -= Unwrap(expander, handler);
        }

        public void SetPointerPressedEvent(InputElement element, EventHandler<PointerPressedEventArgs> handler)
        {
            element.PointerPressed += Wrap(element, handler);
        }

        public void UnsetPointerPressedEvent(InputElement element, EventHandler<PointerPressedEventArgs> handler)
        {
            element.PointerPressed -= Unwrap(element, handler);
        }

        public void SetPointerReleasedEvent(InputElement element, EventHandler<PointerReleasedEventArgs> handler)
        {
            element.PointerReleased += Wrap(element, handler);
        }

        public void UnsetPointerReleasedEvent(InputElement element, EventHandler<PointerReleasedEventArgs> handler)
        {
            element.PointerReleased -= Unwrap(element, handler);
        }

        public void SetPointerMovedEvent(InputElement element, EventHandler<PointerEventArgs> handler)
        {
            element.PointerMoved += Wrap(element, handler);
        }

        public void UnsetPointerMovedEvent(InputElement element, EventHandler<PointerEventArgs> handler)
        {
            element.PointerMoved -= Unwrap(element, handler);
        }

        public void SetPointerEnteredEvent(InputElement element, EventHandler<PointerEventArgs> handler)
        {
            element.PointerEntered += Wrap(element, handler);
        }

        public void UnsetPointerEnteredEvent(InputElement element, EventHandler<PointerEventArgs> handler)
        {
            element.PointerEntered -= Unwrap(element, handler);
        }

        public void SetPointerExitedEvent(InputElement element, EventHandler<PointerEventArgs> handler)
        {
            element.PointerExited += Wrap(element, handler);
        }

        public void UnsetPointerExitedEvent(InputElement element, EventHandler<PointerEventArgs> handler)
        {
            element.PointerExited -= Unwrap(element, handler);
        }

        public void SetGotFocusEvent(InputElement element, EventHandler<GotFocusEventArgs> handler)
        {
            element.GotFocus += Wrap(element, handler);
        }

        public void UnsetGotFocusEvent(InputElement element, EventHandler<GotFocusEventArgs> handler)
        {
            element.GotFocus -= Unwrap(element, handler);
        }

        public void SetIsCheckedChangedEvent(ToggleButton button, EventHandler<RoutedEventArgs> handler)
        {
            button.IsCheckedChanged += Wrap(button, handler);
        }

        public void UnsetIsCheckedChangedEvent(ToggleButton button, EventHandler<RoutedEventArgs> handler)
        {
            button.IsCheckedChanged -= Unwrap(button, handler);
        }

        public void SetClickEvent(NativeMenuItem menuItem, EventHandler<EventArgs> handler)
        {
            menuItem.Click += ToEventHandler(Wrap(menuItem, handler));
        }

        public void UnsetClickEvent(NativeMenuItem menuItem, EventHandler<EventArgs> handler)
        {
            menuItem.Click -= ToEventHandler(Unwrap(menuItem, handler));
        }

        public void SetUpdateNeededEvent(NativeMenu menu, EventHandler<EventArgs> handler)
        {
            menu.NeedsUpdate += Wrap(menu, handler);
        }

        public void UnsetUpdateNeededEvent(NativeMenu menu, EventHandler<EventArgs> handler)
        {
            menu.NeedsUpdate -= Unwrap(menu, handler);
        }

        public void SetSelectedSegmentChangedEvent(Controls.ButtonGroup buttonGroup, EventHandler<EventArgs> handler)
        {
            buttonGroup.SelectedSegmentChanged += ToEventHandler(Wrap(buttonGroup, handler));
        }

        public void UnsetSelectedSegmentChangedEvent(Controls.ButtonGroup buttonGroup, EventHandler<EventArgs> handler)
        {
            buttonGroup.SelectedSegmentChanged -= ToEventHandler(Unwrap(buttonGroup, handler));
        }

        public void SetRowExpandingEvent(
            HierarchicalTreeDataGridSource<PlasticGui.IPlasticTreeNode> source, EventHandler<RowEventArgs> handler)
        {
            source.RowExpanding += Wrap<RowEventArgs<HierarchicalRow<PlasticGui.IPlasticTreeNode>>>(
                source, handler, (sender, e) => handler(sender, e));
        }

        public void UnsetRowExpandingEvent(
            HierarchicalTreeDataGridSource<PlasticGui.IPlasticTreeNode> source, EventHandler<RowEventArgs> handler)
        {
            source.RowExpanding -= (EventHandler<RowEventArgs<HierarchicalRow<PlasticGui.IPlasticTreeNode>>>)
                Remove(source, handler);
        }

        public void SetRowExpandedEvent(
            HierarchicalTreeDataGridSource<PlasticGui.IPlasticTreeNode> source, EventHandler<RowEventArgs> handler)
        {
            source.RowExpanded += Wrap<RowEventArgs<HierarchicalRow<PlasticGui.IPlasticTreeNode>>>(
                source, handler, (sender, e) => handler(sender, e));
        }

        public void UnsetRowExpandedEvent(
            HierarchicalTreeDataGridSource<PlasticGui.IPlasticTreeNode> source, EventHandler<RowEventArgs> handler)
        {
            source.RowExpanded -= (EventHandler<RowEventArgs<HierarchicalRow<PlasticGui.IPlasticTreeNode>>>)
                Remove(source, handler);
        }

        public void SetRowCollapsingEvent(
            HierarchicalTreeDataGridSource<PlasticGui.IPlasticTreeNode> source, EventHandler<RowEventArgs> handler)
        {
            source.RowCollapsing += Wrap<RowEventArgs<HierarchicalRow<PlasticGui.IPlasticTreeNode>>>(
                source, handler, (sender, e) => handler(sender, e));
        }

        public void UnsetRowCollapsingEvent(
            HierarchicalTreeDataGridSource<PlasticGui.IPlasticTreeNode> source, EventHandler<RowEventArgs> handler)
        {
            source.RowCollapsing -= (EventHandler<RowEventArgs<HierarchicalRow<PlasticGui.IPlasticTreeNode>>>)
                Remove(source, handler);
        }

        public void SetRowDragStartedEvent(
            TreeDataGrid tree, EventHandler<TreeDataGridRowDragStartedEventArgs> handler)
        {
            tree.RowDragStarted += Wrap(tree, handler);
        }

        public void UnsetRowDragStartedEvent(
            TreeDataGrid tree, EventHandler<TreeDataGridRowDragStartedEventArgs> handler)
        {
            tree.RowDragStarted -= Unwrap(tree, handler);
        }

        public void SetRowDragOverEvent(TreeDataGrid tree, EventHandler<TreeDataGridRowDragEventArgs> handler)
        {
            tree.RowDragOver += Wrap(tree, handler);
        }

        public void UnsetRowDragOverEvent(TreeDataGrid tree, EventHandler<TreeDataGridRowDragEventArgs> handler)
        {
            tree.RowDragOver -= Unwrap(tree, handler);
        }

        public void SetRowDropEvent(TreeDataGrid tree, EventHandler<TreeDataGridRowDragEventArgs> handler)
        {
            tree.RowDrop += Wrap(tree, handler);
        }

        public void UnsetRowDropEvent(TreeDataGrid tree, EventHandler<TreeDataGridRowDragEventArgs> handler)
        {
            tree.RowDrop -= Unwrap(tree, handler);
        }

        public void SetSelectionChangingEvent(TreeDataGrid tree, EventHandler<CancelEventArgs> handler)
        {
            EventHandler<CancelEventArgs> wrapped = Wrap(tree, handler);
            tree.SelectionChanging += (CancelEventHandler)Delegate.CreateDelegate(
                typeof(CancelEventHandler), wrapped.Target, wrapped.Method);
        }

        public void UnsetSelectionChangingEvent(TreeDataGrid tree, EventHandler<CancelEventArgs> handler)
        {
            EventHandler<CancelEventArgs> wrapped = Unwrap(tree, handler);
            if (wrapped != null)
                tree.SelectionChanging -= (CancelEventHandler)Delegate.CreateDelegate(
                    typeof(CancelEventHandler), wrapped.Target, wrapped.Method);
        }

        public void SetSelectedIndexChangedEvent(Controls.DropDownTextBox dropDown, EventHandler<EventArgs> handler)
        {
            dropDown.SelectedIndexChanged += ToEventHandler(Wrap(dropDown, handler));
        }

        public void UnsetSelectedIndexChangedEvent(Controls.DropDownTextBox dropDown, EventHandler<EventArgs> handler)
        {
            dropDown.SelectedIndexChanged -= ToEventHandler(Unwrap(dropDown, handler));
        }

        public static void SetSelectedSegmentChangedEvent(
            Controls.ButtonGroup buttonGroup, EventHandler<EventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetSelectedSegmentChangedEvent(buttonGroup, handler);
        }

        public static void UnsetSelectedSegmentChangedEvent(
            Controls.ButtonGroup buttonGroup, EventHandler<EventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetSelectedSegmentChangedEvent(buttonGroup, handler);
        }

        public void SetContainerClearingEvent(ItemsControl itemsControl, EventHandler<ContainerClearingEventArgs> handler)
        {
            itemsControl.ContainerClearing += Wrap(itemsControl, handler);
        }

        public void UnsetContainerClearingEvent(ItemsControl itemsControl, EventHandler<ContainerClearingEventArgs> handler)
        {
            itemsControl.ContainerClearing -= Unwrap(itemsControl, handler);
        }

        public void SetTextChangedEvent(TextBox textBox, EventHandler<TextChangedEventArgs> handler)
        {
            textBox.TextChanged += Wrap(textBox, handler);
        }

        public void UnsetTextChangedEvent(TextBox textBox, EventHandler<TextChangedEventArgs> handler)
        {
            textBox.TextChanged -= Unwrap(textBox, handler);
        }

        public void SetCellPreparedEvent(TreeDataGrid grid, EventHandler<TreeDataGridCellEventArgs> handler)
        {
            grid.CellPrepared += Wrap(grid, handler);
        }

        public void UnsetCellPreparedEvent(TreeDataGrid grid, EventHandler<TreeDataGridCellEventArgs> handler)
        {
            grid.CellPrepared -= Unwrap(grid, handler);
        }

        public void SetCellClearingEvent(TreeDataGrid grid, EventHandler<TreeDataGridCellEventArgs> handler)
        {
            grid.CellClearing += Wrap(grid, handler);
        }

        public void UnsetCellClearingEvent(TreeDataGrid grid, EventHandler<TreeDataGridCellEventArgs> handler)
        {
            grid.CellClearing -= Unwrap(grid, handler);
        }

        public void SetSelectionChangedEvent(SelectingItemsControl control, EventHandler<SelectionChangedEventArgs> handler)
        {
            control.SelectionChanged += Wrap(control, handler);
        }

        public void UnsetSelectionChangedEvent(SelectingItemsControl control, EventHandler<SelectionChangedEventArgs> handler)
        {
            control.SelectionChanged -= Unwrap(control, handler);
        }

        public void SetSelectionChangedEvent(
            ITreeSelectionModel selection, EventHandler<TreeSelectionModelSelectionChangedEventArgs> handler)
        {
            if (selection != null)
                selection.SelectionChanged += Wrap(selection, handler);
        }

        public void UnsetSelectionChangedEvent(
            ITreeSelectionModel selection, EventHandler<TreeSelectionModelSelectionChangedEventArgs> handler)
        {
            if (selection != null)
                selection.SelectionChanged -= Unwrap(selection, handler);
        }

        public void SetPropertyChangedEvent(AvaloniaObject target, EventHandler<AvaloniaPropertyChangedEventArgs> handler)
        {
            target.PropertyChanged += Wrap(target, handler);
        }

        public void UnsetPropertyChangedEvent(AvaloniaObject target, EventHandler<AvaloniaPropertyChangedEventArgs> handler)
        {
            target.PropertyChanged -= Unwrap(target, handler);
        }

        public void SetClosingEvent(Window window, EventHandler<WindowClosingEventArgs> handler)
        {
            window.Closing += Wrap(window, handler);
        }

        public void UnsetClosingEvent(Window window, EventHandler<WindowClosingEventArgs> handler)
        {
            window.Closing -= Unwrap(window, handler);
        }

        public void SetActivatedEvent(Window window, EventHandler<EventArgs> handler)
        {
            window.Activated += ToEventHandler(Wrap(window, handler));
        }

        public void UnsetActivatedEvent(Window window, EventHandler<EventArgs> handler)
        {
            window.Activated -= ToEventHandler(Unwrap(window, handler));
        }

        public void SetDeactivatedEvent(Window window, EventHandler<EventArgs> handler)
        {
            window.Deactivated += ToEventHandler(Wrap(window, handler));
        }

        public void UnsetDeactivatedEvent(Window window, EventHandler<EventArgs> handler)
        {
            window.Deactivated -= ToEventHandler(Unwrap(window, handler));
        }

        public void SetTextChangedEvent(
            AvaloniaEdit.TextEditor textBox, EventHandler<EventArgs> handler)
        {
            textBox.TextChanged += ToEventHandler(Wrap(textBox, handler));
        }

        public void UnsetTextChangedEvent(
            AvaloniaEdit.TextEditor textBox, EventHandler<EventArgs> handler)
        {
            textBox.TextChanged -= ToEventHandler(Unwrap(textBox, handler));
        }

        public void SetFlyoutOpenedEvent(FlyoutBase flyout, EventHandler<EventArgs> handler)
        {
            flyout.Opened += ToEventHandler(Wrap(flyout, handler));
        }

        public void UnsetFlyoutOpenedEvent(FlyoutBase flyout, EventHandler<EventArgs> handler)
        {
            flyout.Opened -= ToEventHandler(Unwrap(flyout, handler));
        }

        public void SetLayoutUpdatedEvent(Control control, EventHandler<EventArgs> handler)
        {
            control.LayoutUpdated += ToEventHandler(Wrap(control, handler));
        }

        public void UnsetLayoutUpdatedEvent(Control control, EventHandler<EventArgs> handler)
        {
            control.LayoutUpdated -= ToEventHandler(Unwrap(control, handler));
        }

        /// <summary>
        /// Calls the handler with the new text every time the text box's text changes.
        /// </summary>
        public void SetObservableTextProperty(TextBox textBox, Action<string> handler)
        {
            EventHandler<AvaloniaPropertyChangedEventArgs> wrapped = Wrap<AvaloniaPropertyChangedEventArgs>(
                textBox, handler, (sender, e) =>
                {
                    if (e.Property == TextBox.TextProperty)
                        handler(textBox.Text);
                });
            textBox.PropertyChanged += wrapped;
        }

        public void UnsetObservableTextProperty(TextBox textBox, Action<string> handler)
        {
            textBox.PropertyChanged -= (EventHandler<AvaloniaPropertyChangedEventArgs>)Remove(textBox, handler);
        }

        public void AddHandler<TArgs>(
            Interactive target, RoutedEvent<TArgs> routedEvent, EventHandler<TArgs> handler)
            where TArgs : RoutedEventArgs
        {
            target.AddHandler(routedEvent, Wrap(target, handler));
        }

        public void RemoveHandler<TArgs>(
            Interactive target, RoutedEvent<TArgs> routedEvent, EventHandler<TArgs> handler)
            where TArgs : RoutedEventArgs
        {
            EventHandler<TArgs> wrapped = Unwrap(target, handler);
            if (wrapped != null)
                target.RemoveHandler(routedEvent, wrapped);
        }

        public static void SetClickEvent(
            Button button, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetClickEvent(button, handler);
        }

        public static void UnsetClickEvent(
            Button button, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetClickEvent(button, handler);
        }

        public static void SetClickEvent(
            MenuItem menuItem, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetClickEvent(menuItem, handler);
        }

        public static void UnsetClickEvent(
            MenuItem menuItem, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetClickEvent(menuItem, handler);
        }

        public static void SetClickEvent(
            SplitButton button, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetClickEvent(button, handler);
        }

        public static void UnsetClickEvent(
            SplitButton button, EventHandler<RoutedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetClickEvent(button, handler);
        }

        public static void SetKeyDownEvent(
            InputElement element, EventHandler<KeyEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetKeyDownEvent(element, handler);
        }

        public static void UnsetKeyDownEvent(
            InputElement element, EventHandler<KeyEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetKeyDownEvent(element, handler);
        }

        public static void SetDoubleTappedEvent(
            InputElement element, EventHandler<TappedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetDoubleTappedEvent(element, handler);
        }

        public static void UnsetDoubleTappedEvent(
            InputElement element, EventHandler<TappedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetDoubleTappedEvent(element, handler);
        }

        public static void SetPointerPressedEvent(
            InputElement element, EventHandler<PointerPressedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetPointerPressedEvent(element, handler);
        }

        public static void UnsetPointerPressedEvent(
            InputElement element, EventHandler<PointerPressedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetPointerPressedEvent(element, handler);
        }

        public static void SetPointerReleasedEvent(
            InputElement element, EventHandler<PointerReleasedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetPointerReleasedEvent(element, handler);
        }

        public static void UnsetPointerReleasedEvent(
            InputElement element, EventHandler<PointerReleasedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetPointerReleasedEvent(element, handler);
        }

        public static void SetPointerEnteredEvent(
            InputElement element, EventHandler<PointerEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetPointerEnteredEvent(element, handler);
        }

        public static void UnsetPointerEnteredEvent(
            InputElement element, EventHandler<PointerEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetPointerEnteredEvent(element, handler);
        }

        public static void SetPointerExitedEvent(
            InputElement element, EventHandler<PointerEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetPointerExitedEvent(element, handler);
        }

        public static void UnsetPointerExitedEvent(
            InputElement element, EventHandler<PointerEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetPointerExitedEvent(element, handler);
        }

        public static void SetGotFocusEvent(
            InputElement element, EventHandler<GotFocusEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetGotFocusEvent(element, handler);
        }

        public static void UnsetGotFocusEvent(
            InputElement element, EventHandler<GotFocusEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetGotFocusEvent(element, handler);
        }

        public static void SetTextChangedEvent(
            TextBox textBox, EventHandler<TextChangedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetTextChangedEvent(textBox, handler);
        }

        public static void UnsetTextChangedEvent(
            TextBox textBox, EventHandler<TextChangedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetTextChangedEvent(textBox, handler);
        }

        public static void SetSelectionChangedEvent(
            SelectingItemsControl control, EventHandler<SelectionChangedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetSelectionChangedEvent(control, handler);
        }

        public static void UnsetSelectionChangedEvent(
            SelectingItemsControl control, EventHandler<SelectionChangedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetSelectionChangedEvent(control, handler);
        }

        public static void SetSelectionChangedEvent(
            ITreeSelectionModel selection, EventHandler<TreeSelectionModelSelectionChangedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetSelectionChangedEvent(selection, handler);
        }

        public static void UnsetSelectionChangedEvent(
            ITreeSelectionModel selection, EventHandler<TreeSelectionModelSelectionChangedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetSelectionChangedEvent(selection, handler);
        }

        public static void SetPropertyChangedEvent(
            AvaloniaObject target, EventHandler<AvaloniaPropertyChangedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetPropertyChangedEvent(target, handler);
        }

        public static void UnsetPropertyChangedEvent(
            AvaloniaObject target, EventHandler<AvaloniaPropertyChangedEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetPropertyChangedEvent(target, handler);
        }

        public static void SetClosingEvent(
            Window window, EventHandler<WindowClosingEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetClosingEvent(window, handler);
        }

        public static void UnsetClosingEvent(
            Window window, EventHandler<WindowClosingEventArgs> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetClosingEvent(window, handler);
        }

        public static void SetObservableTextProperty(
            TextBox textBox, Action<string> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.SetObservableTextProperty(textBox, handler);
        }

        public static void UnsetObservableTextProperty(
            TextBox textBox, Action<string> handler, ProtectedEventsTranslator translator)
        {
            translator.Catcher.UnsetObservableTextProperty(textBox, handler);
        }

        /// <summary>
        /// Runs an action with the same protection the attached handlers get.
        /// </summary>
        public static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                mLog.Error("Unexpected error handling an event", ex);
                Codice.Client.Common.GuiMessage.ShowError(ex.Message);
            }
        }

        protected EventHandler<TArgs> Wrap<TArgs>(object source, EventHandler<TArgs> handler)
        {
            return Wrap<TArgs>(source, handler, (sender, e) => handler(sender, e));
        }

        protected EventHandler<TArgs> Unwrap<TArgs>(object source, EventHandler<TArgs> handler)
        {
            return (EventHandler<TArgs>)Remove(source, handler);
        }

        EventHandler<TArgs> Wrap<TArgs>(object source, Delegate key, EventHandler<TArgs> call)
        {
            EventHandler<TArgs> wrapped = (sender, e) => Run(() => call(sender, e));
            mHandlers.Add(new Entry(source, key, wrapped));
            return wrapped;
        }

        Delegate Remove(object source, Delegate key)
        {
            for (int i = 0; i < mHandlers.Count; i++)
            {
                if (mHandlers[i].Source != source || !Equals(mHandlers[i].Key, key))
                    continue;

                Delegate result = mHandlers[i].Wrapped;
                mHandlers.RemoveAt(i);
                return result;
            }

            return null;
        }

        static EventHandler ToEventHandler(EventHandler<EventArgs> handler)
        {
            if (handler == null)
                return null;

            return (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), handler.Target, handler.Method);
        }

        class Entry
        {
            internal readonly object Source;
            internal readonly Delegate Key;
            internal readonly Delegate Wrapped;

            internal Entry(object source, Delegate key, Delegate wrapped)
            {
                Source = source;
                Key = key;
                Wrapped = wrapped;
            }
        }

        readonly List<Entry> mHandlers = new List<Entry>();

        static readonly ILog mLog = LogManager.GetLogger("EventExceptionsCatcher");
    }
}
