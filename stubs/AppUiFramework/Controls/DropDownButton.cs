// Stands in for the UI framework's drop-down button: a button that opens its flyout below it,
// with hooks for subclasses when it is clicked and when the flyout closes.
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace AppUiFramework.Controls
{
    public class DropDownButton : Avalonia.Controls.DropDownButton
    {
        protected override Type StyleKeyOverride { get { return typeof(Avalonia.Controls.DropDownButton); } }

        /// <summary>
        /// The menu of a drop-down button, built each time it opens.
        /// </summary>
        public interface IDropDownMenu
        {
            List<Control> GetItems();
            void OnClick(string tag);
        }

        public DropDownButton()
        {
            PropertyChanged += (sender, e) =>
            {
                if (e.Property != FlyoutProperty)
                    return;

                if (e.OldValue is FlyoutBase oldFlyout)
                    oldFlyout.Closed -= Flyout_Closed;

                if (e.NewValue is FlyoutBase newFlyout)
                    newFlyout.Closed += Flyout_Closed;
            };
        }

        protected virtual void OnFlyoutClosed()
        {
        }

        void Flyout_Closed(object sender, EventArgs e)
        {
            OnFlyoutClosed();
        }
    }
}
