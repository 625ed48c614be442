// Stands in for the UI framework's button factory: plain, primary, danger, flat, toggle, radio,
// split and link-style buttons with the framework's look.
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Theme;

namespace AppUiFramework.ControlBuilder
{
    public static class Buttons
    {
        public static Button CreateButton(string text)
        {
            Button result = new Button();
            result.Content = text;
            result.MinWidth = MIN_BUTTON_WIDTH;
            result.HorizontalContentAlignment = HorizontalAlignment.Center;
            return result;
        }

        public static Button CreateButton(IImage image, string tooltip)
        {
            return CreateButton(image, tooltip, DEFAULT_ICON_SIZE);
        }

        public static Button CreateButton(IImage image, string tooltip, int imageSize)
        {
            Button result = new Button();
            result.Content = Images.CreateImage(image, imageSize);
            ToolTip.SetTip(result, tooltip);
            return result;
        }

        public static Button CreateButton(IImage image, string tooltip, double imageSize)
        {
            return CreateButton(image, tooltip, (int)imageSize);
        }

        // A flat button filling its row, like an item of a combo box's list.
        public static Button CreateComboBoxItemButton()
        {
            Button result = CreateFlatButton();
            result.HorizontalAlignment = HorizontalAlignment.Stretch;
            result.HorizontalContentAlignment = HorizontalAlignment.Left;
            return result;
        }

        // A radio button drawn as a selectable card: its content is the whole card.
        public static RadioButton CreateCardRadioButton()
        {
            RadioButton result = new RadioButton();
            result.Classes.Add("card");
            result.HorizontalAlignment = HorizontalAlignment.Stretch;
            return result;
        }

        public static Button CreatePrimaryButton(string text)
        {
            Button result = CreateButton(text);
            result.Classes.Add("accent");
            return result;
        }

        public static SplitButton CreatePrimarySplitButton(string text)
        {
            SplitButton result = CreateSplitButton(text);
            result.Classes.Add("accent");
            return result;
        }

        public static Controls.DropDownButton CreateFlatDropDownButton(string text)
        {
            Controls.DropDownButton result = new Controls.DropDownButton();
            result.Content = text;
            SetFlatStyle(result);
            return result;
        }

        public static Button CreatePrimaryButton(string text, IImage image)
        {
            Button result = CreatePrimaryButton(text);
            result.Content = CreateButtonContent(image, text);
            return result;
        }

        public static Button CreateDangerButton(string text)
        {
            Button result = CreateButton(text);
            result.Classes.Add("danger");
            result.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.Error);
            result.Foreground = Brushes.White;
            return result;
        }

        public static Button CreateFlatButton()
        {
            return CreateFlatButton(string.Empty);
        }

        public static Button CreateFlatButton(string text)
        {
            Button result = new Button();
            result.Content = text;
            SetFlatStyle(result);
            return result;
        }

        public static Button CreateFlatButton(IImage image)
        {
            return CreateFlatButton(image, null);
        }

        public static Button CreateFlatButton(IImage image, string tooltip)
        {
            Button result = CreateButton(image, tooltip);
            SetFlatStyle(result);
            return result;
        }

        public static Button CreateSmallFlatButton(IImage image, string tooltip)
        {
            Button result = CreateButton(image, tooltip, SMALL_ICON_SIZE);
            SetFlatStyle(result);
            result.Padding = new Thickness(2);
            return result;
        }

        public static Button CreateSmallLinkButton(IImage image)
        {
            Button result = CreateButton(image, null, SMALL_ICON_SIZE);
            SetLinkLabelStyle(result);
            return result;
        }

        public static Controls.DropDownButton CreateDropDownButton(string text)
        {
            Controls.DropDownButton result = new Controls.DropDownButton();
            result.Content = text;
            return result;
        }

        // The menu opens under the button when its click handler asks for it.
        public static Controls.DropDownButton CreateDropDownButton(string text, ContextMenu menu)
        {
            Controls.DropDownButton result = CreateDropDownButton(text);
            result.ContextMenu = menu;
            return result;
        }

        public static Controls.DropDownButton CreateSmallFlatDropDownButton(IImage image, FlyoutBase flyout)
        {
            Controls.DropDownButton result = new Controls.DropDownButton();
            result.Content = Images.CreateImage(image, SMALL_ICON_SIZE);
            result.Flyout = flyout;
            SetFlatStyle(result);
            return result;
        }

        public static Controls.DropDownButton CreateSmallFlatDropDownButton(IImage image, ContextMenu menu)
        {
            MenuFlyout flyout = new MenuFlyout();
            foreach (object item in menu.Items)
                flyout.Items.Add(item);
            return CreateSmallFlatDropDownButton(image, (FlyoutBase)flyout);
        }

        public static Button CreateImageAndTextButton(IImage image, string text, int imageSize, bool isFlat)
        {
            Button result = new Button();
            StackPanel content = (StackPanel)CreateButtonContent(image, text);
            ((Image)content.Children[0]).Width = imageSize;
            ((Image)content.Children[0]).Height = imageSize;
            result.Content = content;

            if (isFlat)
                SetFlatStyle(result);

            return result;
        }

        public static Button CreatePrimaryFlyoutButton(FlyoutBase flyout)
        {
            Button result = CreatePrimaryButton(string.Empty);
            result.Flyout = flyout;
            return result;
        }

        public static ToggleButton CreateToggleButton(string text)
        {
            ToggleButton result = new ToggleButton();
            result.Content = text;
            return result;
        }

        public static RadioButton CreateRadioButton(string text)
        {
            RadioButton result = new RadioButton();
            result.Content = text;
            return result;
        }

        /// <summary>
        /// The first option starts checked.
        /// </summary>
        public static Controls.RadioButtonGroup CreateRadioButtonGroup(
            string groupName, IList<string> captions)
        {
            Controls.RadioButtonGroup result = new Controls.RadioButtonGroup(groupName, captions, null);
            result.CheckRadioButton(0);
            return result;
        }

        /// <summary>
        /// Captions longer than the space given are trimmed; the first option starts checked.
        /// </summary>
        public static Controls.RadioButtonGroup CreateRadioButtonGroup(
            string groupName, IList<string> captions, TextTrimming textTrimming)
        {
            Controls.RadioButtonGroup result = new Controls.RadioButtonGroup(groupName, captions, null);

            foreach (RadioButton radioButton in result.RadioButtons)
            {
                TextBlock caption = TextBlocks.CreateTextBlock((string)radioButton.Tag);
                caption.TextTrimming = textTrimming;
                radioButton.Content = caption;
            }

            result.CheckRadioButton(0);
            return result;
        }

        public static Controls.RadioButtonGroup CreateRadioButtonGroup(
            string groupName, IList<string> captions, IList<IImage> images)
        {
            return new Controls.RadioButtonGroup(groupName, captions, images);
        }

        /// <summary>
        /// Each button shows its caption with a dimmed comment under it.
        /// </summary>
        public static Controls.RadioButtonGroup CreateRadioButtonGroup(
            string groupName, IList<string> captions, IList<string> comments)
        {
            Controls.RadioButtonGroup result = new Controls.RadioButtonGroup(groupName, captions, null);

            for (int i = 0; i < result.RadioButtons.Count && i < comments.Count; i++)
            {
                TextBlock comment = TextBlocks.CreateTextBlock(comments[i]);
                comment.Opacity = 0.7;

                StackPanel content = new StackPanel();
                content.Children.Add(TextBlocks.CreateTextBlock(captions[i]));
                content.Children.Add(comment);
                result.RadioButtons[i].Content = content;
            }

            return result;
        }

        public static SplitButton CreateSplitButton(string text)
        {
            SplitButton result = new SplitButton();
            result.Content = text;
            return result;
        }

        public static Image CreateButtonImage(IImage image, int imageSize)
        {
            return Images.CreateImage(image, imageSize);
        }

        public static Control CreateButtonContent(string text, IImage image)
        {
            return CreateButtonContent(image, text);
        }

        public static Button CreatePrimaryFlyoutButton(Flyout flyout)
        {
            Button result = new Button();
            result.Classes.Add("accent");
            result.Flyout = flyout;
            return result;
        }

        public static Control CreateButtonContent(IImage image, string text)
        {
            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;
            result.Spacing = 5;
            result.Children.Add(Images.CreateImage(image, DEFAULT_ICON_SIZE));
            result.Children.Add(TextBlocks.CreateTextBlock(text));
            return result;
        }

        public static Button CreateLinkLabel(TextBlock content)
        {
            Button result = new Button();
            result.Content = content;
            SetLinkLabelStyle(result);
            return result;
        }

        public static Button CreateLinkLabel(string text)
        {
            Button result = new Button();
            result.Content = text;
            SetLinkLabelStyle(result);
            return result;
        }

        public static Button CreateUnderlineLinkLabel(string text)
        {
            Button result = new Button();
            TextBlock content = TextBlocks.CreateTextBlock(text);
            content.TextDecorations = TextDecorations.Underline;
            result.Content = content;
            SetLinkLabelStyle(result);
            return result;
        }

        public static void SetLinkLabelStyle(Button button)
        {
            SetFlatStyle(button);
            button.Padding = new Thickness(0);
            button.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Link);
            button.Cursor = new Avalonia.Input.Cursor(Avalonia.Input.StandardCursorType.Hand);
        }

        static void SetFlatStyle(Button button)
        {
            button.Background = Brushes.Transparent;
            button.BorderThickness = new Thickness(0);
        }

        /// <summary>
        /// The menu's items are asked for each time it opens; clicking one hands its tag back.
        /// </summary>
        public static Controls.DropDownButton CreateDropDownButton(string text, Controls.DropDownButton.IDropDownMenu menu)
        {
            Controls.DropDownButton result = CreateDropDownButton(text);
            MenuFlyout flyout = new MenuFlyout();
            flyout.Opening += (sender, e) =>
            {
                flyout.Items.Clear();
                foreach (Control item in menu.GetItems())
                {
                    if (item is MenuItem menuItem)
                        menuItem.Click += (s, args) => Exceptions.EventExceptionsCatcher.Run(
                            () => menu.OnClick(menuItem.Tag as string));
                    flyout.Items.Add(item);
                }
            };
            result.Flyout = flyout;
            return result;
        }

        const int MIN_BUTTON_WIDTH = 80;
        const int DEFAULT_ICON_SIZE = 16;
        const int SMALL_ICON_SIZE = 12;
    }
}
