// Stands in for the UI framework's drop-down button: a button that opens its flyout (or its
// context menu) below it, marks itself with a pseudo-class while open, with hooks for subclasses
// when it is clicked and when the flyout closes; the topbar's buttons ("switchWorkspace") get a
// template with a slot for the arrow shape on their right.
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.LogicalTree;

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

        public string PseudoClassToSetWhenMenuIsOpened { get; set; }

        public DropDownButton()
        {
            PropertyChanged += (sender, e) =>
            {
                if (e.Property == ContextMenuProperty)
                {
                    if (e.OldValue is ContextMenu oldMenu)
                    {
                        oldMenu.Opened -= Menu_Opened;
                        oldMenu.Closed -= Menu_Closed;
                    }

                    if (e.NewValue is ContextMenu newMenu)
                    {
                        newMenu.Opened += Menu_Opened;
                        newMenu.Closed += Menu_Closed;
                    }
                }

                if (e.Property != FlyoutProperty)
                    return;

                if (e.OldValue is FlyoutBase oldFlyout)
                    oldFlyout.Closed -= Flyout_Closed;

                if (e.NewValue is FlyoutBase newFlyout)
                    newFlyout.Closed += Flyout_Closed;
            };
        }

        protected override void OnClick()
        {
            base.OnClick();

            if (Flyout == null && ContextMenu != null)
                ContextMenu.Open(this);
        }

        protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e)
        {
            base.OnAttachedToLogicalTree(e);

            if (Classes.Contains("switchWorkspace") && !mbTemplateSet)
            {
                mbTemplateSet = true;
                Template = BuildArrowShapeTemplate();
            }
        }

        protected virtual void OnFlyoutClosed()
        {
        }

        void Flyout_Closed(object sender, EventArgs e)
        {
            SetMenuOpenedPseudoClass(false);
            OnFlyoutClosed();
        }

        void Menu_Opened(object sender, EventArgs e)
        {
            SetMenuOpenedPseudoClass(true);
        }

        void Menu_Closed(object sender, EventArgs e)
        {
            SetMenuOpenedPseudoClass(false);
        }

        void SetMenuOpenedPseudoClass(bool isOpened)
        {
            if (!string.IsNullOrEmpty(PseudoClassToSetWhenMenuIsOpened))
                PseudoClasses.Set(PseudoClassToSetWhenMenuIsOpened, isOpened);
        }

        static IControlTemplate BuildArrowShapeTemplate()
        {
            return new FuncControlTemplate<DropDownButton>((button, nameScope) =>
            {
                DockPanel panel = new DockPanel();

                Panel arrowShape = new Panel { Name = "PART_RightArrowShape" };
                arrowShape.RegisterInNameScope(nameScope);
                DockPanel.SetDock(arrowShape, Dock.Right);

                ContentPresenter content = new ContentPresenter
                {
                    Name = "PART_ContentPresenter",
                    VerticalAlignment = VerticalAlignment.Center,
                    [!ContentPresenter.ContentProperty] = button[!ContentProperty],
                    [!ContentPresenter.BackgroundProperty] = button[!BackgroundProperty],
                    [!ContentPresenter.PaddingProperty] = button[!PaddingProperty],
                };
                content.RegisterInNameScope(nameScope);

                panel.Children.Add(arrowShape);
                panel.Children.Add(content);
                return panel;
            });
        }

        bool mbTemplateSet;
    }
}
