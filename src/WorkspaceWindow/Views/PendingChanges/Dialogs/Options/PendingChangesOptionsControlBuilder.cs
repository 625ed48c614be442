/*
 * Builds the shared controls of the pending changes option pages, with fixed margins that line up
 * each explanation under its check box text.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options
{
    /// <summary>
    /// The controls the option pages share: bold check boxes with their explanation indented
    /// under them, and areas that group an option with its explanation.
    /// </summary>
    internal static class PendingChangesOptionsControlBuilder
    {
        internal static CheckBox CreateDemiBoldCheckBox(string text)
        {
            CheckBox result = ControlBuilder.Checkboxes.CreateCheckBox(text);
            result.FontWeight = FontWeight.DemiBold;
            // Only a top margin of SPACING is set, so consecutive options are separated above each
            // check box.
            result.Margin = new Thickness(0, SPACING, 0, 0);
            return result;
        }

        internal static TextBlock CreateMultilineIndentedTextBlock(string text)
        {
            TextBlock result = ControlBuilder.TextBlocks.CreateMultilineTextBlock(text);
            // Indented by INDENT (25) on the left and SPACING (5) below, so the text sits under
            // the check box label and closes off its option.
            result.Margin = new Thickness(INDENT, 0, 0, SPACING);
            ControlBuilder.TextBlocks.AddDescriptionClass(result);
            return result;
        }

        internal static Panel CreateIndentedArea(params Control[] controls)
        {
            // The same stack panel as a non-indented area, shifted right by INDENT.
            Panel result = CreateNonIndentedArea(controls);
            result.Margin = new Thickness(INDENT, 0, 0, 0);
            return result;
        }

        internal static Panel CreateNonIndentedArea(params Control[] controls)
        {
            StackPanel result = new StackPanel();

            foreach (Control control in controls)
                result.Children.Add(control);

            return result;
        }

        const int INDENT = 25;
        const int SPACING = 5;
    }
}
