/*
 * Edits one Rule as a row of controls and hands back an edited copy. CreateView must run before
 * GetRule or Dispose, because both read the controls it builds. Which controls exist depends on
 * the rule type. The delete button disposes the row and removes it from the panel passed to
 * CreateView.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using PlasticGui;

using Rule = PlasticGui.WorkspaceWindow.Configuration.Rule;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Options.ConditionalFormat
{
    /// <summary>
    /// One row of the filter and conditional format rules: whether it is on, what it does, the
    /// query conditions it runs (filters and custom formats), the colour it paints (formats) and a
    /// button that takes the row out of its list.
    /// </summary>
    internal class RulePanel :
        DockPanel,
        ColorPickerButton.IColorChangedListener,
        ColorPickerButton.IPopupClosedListener
    {
        /// <summary>
        /// A new rule starts orange; its other fields, such as IsEnabled and Query, keep the Rule
        /// defaults.
        /// </summary>
        internal RulePanel(Rule.Type type, Rule.FormattedObject formatTarget)
            : this(new Rule
            {
                RuleType = type,
                Target = formatTarget,
                Color = Colors.Orange.ToArgb()
            })
        {
        }

        internal RulePanel(Rule rule)
        {
            mRule = rule;
        }

        internal void CreateView(Panel parentPanel)
        {
            mParentPanel = parentPanel;

            Margin = new Thickness(4, 2);

            mEnabledCheckBox = new CheckBox
            {
                IsChecked = mRule.IsEnabled,
                VerticalAlignment = VerticalAlignment.Center
            };

            mDeleteButton = new Button
            {
                Content = "\u2715",
                VerticalAlignment = VerticalAlignment.Center
            };
            ToolTip.SetTip(mDeleteButton, PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));
            // The handler is routed through mEventExceptionsCatcher, and Dispose unhooks it with
            // the same handler.
            mEventExceptionsCatcher.SetClickEvent(mDeleteButton, DeleteButton_Click);

            // DockPanel docks children in the order they are added. The check box goes at the
            // left, the delete button at the far right and the colour button just inside it. The
            // last child, the caption and query stack, fills the space that remains.
            DockPanel.SetDock(mEnabledCheckBox, Dock.Left);
            DockPanel.SetDock(mDeleteButton, Dock.Right);
            Children.Add(mEnabledCheckBox);
            Children.Add(mDeleteButton);

            // Inclusion and Exclusion filters get no colour button; every other type does.
            if (IsFormatRule(mRule.RuleType))
            {
                mColorButton = new ColorPickerButton(this, this)
                {
                    Width = 24,
                    Margin = new Thickness(4, 0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                mColorButton.SetColor(ColorExtensions.FromArgb(mRule.Color));
                DockPanel.SetDock(mColorButton, Dock.Right);
                Children.Add(mColorButton);
            }

            StackPanel content = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            content.Children.Add(new TextBlock { Text = GetCaption(mRule) });

            // Only filters and Custom formats carry a query. A Custom rule therefore shows both a
            // colour and a query, while BranchesPendingMerges and ActiveBranch show a colour but
            // no query box.
            if (HasQuery(mRule.RuleType))
            {
                mQueryTextBox = new TextBox
                {
                    Text = mRule.Query,
                    Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.RuleQueryWatermark)
                };
                content.Children.Add(mQueryTextBox);
            }

            Children.Add(content);
        }

        internal Rule GetRule()
        {
            // Always returns a new Rule, since mRule is read-only and never edited. The rule
            // counts as enabled only when the box is checked, not when it is indeterminate.
            // Without a query box the query is null. Otherwise null text becomes empty and the
            // rest is trimmed, so " a = 1 " becomes "a = 1". The colour falls back to the original
            // when there is no colour button.
            return new Rule
            {
                RuleType = mRule.RuleType,
                Target = mRule.Target,
                IsEnabled = mEnabledCheckBox.IsChecked == true,
                Query = mQueryTextBox == null ? null : (mQueryTextBox.Text ?? string.Empty).Trim(),
                Color = mColorButton == null ? mRule.Color : mColorButton.Color.ToArgb()
            };
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mDeleteButton, DeleteButton_Click);

            // Only format rules have a colour button to dispose.
            if (mColorButton != null)
                mColorButton.Dispose();
        }

        /// <summary>
        /// Both listener calls do nothing; the picked colour is read from the button when GetRule
        /// runs.
        /// </summary>
        void ColorPickerButton.IColorChangedListener.OnColorChanged(Color color)
        {
        }

        void ColorPickerButton.IPopupClosedListener.OnPopupClosed()
        {
        }

        void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler is unhooked before the row leaves the panel; the panel's other rows are
            // untouched.
            Dispose();
            mParentPanel.Children.Remove(this);
        }

        static bool IsFormatRule(Rule.Type type)
        {
            // Any type not named here, including BranchesPendingMerges, ActiveBranch and Custom,
            // counts as a format rule.
            return type != Rule.Type.Inclusion && type != Rule.Type.Exclusion;
        }

        static bool HasQuery(Rule.Type type)
        {
            return type == Rule.Type.Inclusion || type == Rule.Type.Exclusion || type == Rule.Type.Custom;
        }

        static string GetCaption(Rule rule)
        {
            // The rule type decides the caption first. Only the remaining types, such as Custom,
            // fall through to the target, and any target other than Changeset or Label gets the
            // custom branch caption.
            switch (rule.RuleType)
            {
                case Rule.Type.Inclusion:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.RuleInclusionCaption);
                case Rule.Type.Exclusion:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.RuleExclusionCaption);
                case Rule.Type.BranchesPendingMerges:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.NonIntegratedBranchesMenuItem);
                case Rule.Type.ActiveBranch:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.ActiveBranchMenuItem);
            }

            switch (rule.Target)
            {
                case Rule.FormattedObject.Changeset:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.CustomChangesetQueryMenuItem);
                case Rule.FormattedObject.Label:
                    return PlasticLocalization.GetString(PlasticLocalization.Name.CustomLabelQueryMenuItem);
            }

            return PlasticLocalization.GetString(PlasticLocalization.Name.CustomBranchQueryMenuItem);
        }

        Panel mParentPanel;
        CheckBox mEnabledCheckBox;
        TextBox mQueryTextBox;
        ColorPickerButton mColorButton;
        Button mDeleteButton;

        readonly Rule mRule;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
