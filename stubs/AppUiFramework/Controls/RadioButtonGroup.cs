// Stands in for the UI framework's group of radio buttons sharing one group name.
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;

namespace AppUiFramework.Controls
{
    public class RadioButtonGroup : StackPanel
    {
        public List<RadioButton> RadioButtons { get { return mRadioButtons; } }

        public RadioButtonGroup(string groupName, IList<string> captions, IList<IImage> images)
        {
            Spacing = 5;

            for (int i = 0; i < captions.Count; i++)
            {
                RadioButton radioButton = new RadioButton();
                radioButton.GroupName = string.IsNullOrEmpty(groupName) ? GetHashCode().ToString() : groupName;
                radioButton.Content = images != null && i < images.Count ?
                    Buttons.CreateButtonContent(images[i], captions[i]) : (object)captions[i];
                radioButton.Tag = captions[i];
                // Callers place the buttons themselves, so the group doesn't parent them.
                mRadioButtons.Add(radioButton);
            }
        }

        /// <summary>
        /// The buttons join the group's panel once it is shown; callers that place the buttons
        /// in panels of their own leave the group out.
        /// </summary>
        protected override void OnAttachedToLogicalTree(Avalonia.LogicalTree.LogicalTreeAttachmentEventArgs e)
        {
            foreach (RadioButton radioButton in mRadioButtons)
            {
                if (radioButton.Parent == null)
                    Children.Add(radioButton);
            }

            base.OnAttachedToLogicalTree(e);
        }

        public void CheckRadioButton(int index)
        {
            if (index >= 0 && index < mRadioButtons.Count)
                mRadioButtons[index].IsChecked = true;
        }

        public int GetCheckedRadioButtonIndex()
        {
            return mRadioButtons.FindIndex(radioButton => radioButton.IsChecked == true);
        }

        public string GetCheckedRadioButtonText()
        {
            int index = GetCheckedRadioButtonIndex();
            return index < 0 ? null : (string)mRadioButtons[index].Tag;
        }

        public void AddIsCheckedChangedEvent(EventHandler<RoutedEventArgs> handler)
        {
            foreach (RadioButton radioButton in mRadioButtons)
                radioButton.IsCheckedChanged += handler;

            mCheckedChangedHandlers.Add(handler);
        }

        public void Dispose()
        {
            foreach (EventHandler<RoutedEventArgs> handler in mCheckedChangedHandlers)
            {
                foreach (RadioButton radioButton in mRadioButtons)
                    radioButton.IsCheckedChanged -= handler;
            }

            mCheckedChangedHandlers.Clear();
        }

        readonly List<EventHandler<RoutedEventArgs>> mCheckedChangedHandlers =
            new List<EventHandler<RoutedEventArgs>>();

        readonly List<RadioButton> mRadioButtons = new List<RadioButton>();
    }
}
