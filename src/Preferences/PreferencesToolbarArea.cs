/*
 * A horizontal row of toggle buttons, one per TabItem, that acts as a radio group. Clicking a
 * button calls SelectTab, which checks only that button, records the tab and reports it through
 * the callback given to the constructor. The callback runs on every selection, including a click
 * on the tab that is already selected, and SelectTab can also be called directly to select a tab
 * without a click.
 */
using System;

using Avalonia.Controls;
using Avalonia.Layout;

using PlasticGui;

namespace PlasticAvalonia.Preferences
{
    /// <summary>
    /// The row of tabs at the top of the preferences; choosing one shows its page.
    /// </summary>
    internal class PreferencesToolbarArea : StackPanel
    {
        internal enum TabItem
        {
            DiffAndMerge,
            CommentsOptions,
            ShelvesOptions
        }

        internal TabItem SelectedTab { get { return mSelectedTab; } }

        internal PreferencesToolbarArea(Action<TabItem> tabSelected)
        {
            mTabSelected = tabSelected;

            Orientation = Orientation.Horizontal;
            Spacing = 5;

            AddTab(TabItem.DiffAndMerge, PlasticLocalization.Name.PreferencesDiffAndMergeTab);
            AddTab(TabItem.CommentsOptions, PlasticLocalization.Name.PreferencesCommentsTab);
            AddTab(TabItem.ShelvesOptions, PlasticLocalization.Name.PreferencesShelvesTab);
        }

        internal void SelectTab(TabItem tab)
        {
            mSelectedTab = tab;

            // The cast holds only while AddTab is the only way children are added; the loop also
            // re-checks a button that a second click has just unchecked.
            foreach (ToggleButtonTab button in Children)
                button.IsChecked = button.Tab == tab;

            // Called even when the tab hasn't changed, so the owner must tolerate repeated
            // notifications.
            mTabSelected(tab);
        }

        void AddTab(TabItem tab, PlasticLocalization.Name text)
        {
            ToggleButtonTab button = new ToggleButtonTab(tab);
            button.Content = PlasticLocalization.GetString(text);
            button.Click += (sender, e) => SelectTab(tab);
            Children.Add(button);
        }

        class ToggleButtonTab : Avalonia.Controls.Primitives.ToggleButton
        {
            /// <summary>
            /// Reports plain ToggleButton as its style key so the theme's ToggleButton style
            /// applies to this subclass.
            /// </summary>
            protected override Type StyleKeyOverride { get { return typeof(Avalonia.Controls.Primitives.ToggleButton); } }

            internal TabItem Tab { get; }

            internal ToggleButtonTab(TabItem tab)
            {
                Tab = tab;
            }
        }

        TabItem mSelectedTab;

        readonly Action<TabItem> mTabSelected;
    }
}
