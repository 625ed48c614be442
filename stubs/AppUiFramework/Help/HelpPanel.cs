// Stands in for the UI framework's help panel at the bottom of a view: a help text with links
// that run the actions the views register, and a button to close it.
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;

using PlasticGui;
using PlasticGui.Help.Actions;

namespace AppUiFramework.Help
{
    public class HelpPanel : Border, IDisposable
    {
        public static HelpPanel BuildForPlastic(ViewType viewType)
        {
            return BuildForPlastic(viewType, new Dictionary<HelpAction, Action>(), null);
        }

        public static HelpPanel BuildForPlastic(
            ViewType viewType, Dictionary<HelpAction, Action> helpActions, string helpText)
        {
            HelpPanel result = new HelpPanel(helpText);
            result.AddHelpActions(viewType, helpActions);
            return result;
        }

        public HelpPanel(string helpText)
        {
            mHelpText = helpText;

            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.InfoAreaBackground);
            BorderBrush = ThemeBrushes.GetBrush(ThemeBrushes.Name.Border);
            BorderThickness = new Thickness(0, 1, 0, 0);
            Padding = new Thickness(10, 5);
            IsVisible = false;

            mTextBlock = TextBlocks.CreateMultilineTextBlock(string.Empty);
            mLinksPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
            mCloseButton = Buttons.CreateLinkLabel("x");
            mCloseButton.Click += CloseButton_Click;

            DockPanel content = new DockPanel();
            DockPanel.SetDock(mCloseButton, Dock.Right);
            DockPanel.SetDock(mLinksPanel, Dock.Bottom);
            content.Children.Add(mCloseButton);
            content.Children.Add(mLinksPanel);
            content.Children.Add(mTextBlock);
            Child = content;
        }

        public void AddHelpActions(ViewType viewType, Dictionary<HelpAction, Action> helpActions)
        {
            mHelpActions[viewType] = helpActions ?? new Dictionary<HelpAction, Action>();
        }

        public void RemoveHelpActions(ViewType viewType)
        {
            mHelpActions.Remove(viewType);
        }

        /// <summary>
        /// Shows the text (the panel's own help text when null) with one link per action; a link
        /// runs the action registered by the view that showed the help.
        /// </summary>
        public void Show(ViewType viewType, string text, IList<KeyValuePair<string, HelpAction>> links)
        {
            mTextBlock.Text = text ?? mHelpText;
            mLinksPanel.Children.Clear();

            Dictionary<HelpAction, Action> actions;
            mHelpActions.TryGetValue(viewType, out actions);

            if (links != null)
            {
                foreach (KeyValuePair<string, HelpAction> link in links)
                {
                    Action action;
                    if (actions == null || !actions.TryGetValue(link.Value, out action))
                        continue;

                    Button linkButton = Buttons.CreateLinkLabel(link.Key);
                    linkButton.Click += (sender, e) => Exceptions.EventExceptionsCatcher.Run(action);
                    mLinksPanel.Children.Add(linkButton);
                }
            }

            IsVisible = true;
        }

        public void Hide()
        {
            IsVisible = false;
        }

        public void Dispose()
        {
            mCloseButton.Click -= CloseButton_Click;
            mHelpActions.Clear();
        }

        void CloseButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            Hide();
        }

        readonly string mHelpText;
        readonly TextBlock mTextBlock;
        readonly StackPanel mLinksPanel;
        readonly Button mCloseButton;
        readonly Dictionary<ViewType, Dictionary<HelpAction, Action>> mHelpActions =
            new Dictionary<ViewType, Dictionary<HelpAction, Action>>();
    }
}
