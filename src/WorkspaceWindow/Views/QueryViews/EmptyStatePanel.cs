using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.CM.Common;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews
{
    /// <summary>
    /// Shown by a query view whose query lists nothing: why (the view's explanation), the
    /// repository queried, and a button to reset the filters when filters hide the rows.
    /// </summary>
    internal class EmptyStatePanel : StackPanel
    {
        internal EmptyStatePanel(Action resetFilters, RepositorySpec repSpec)
        {
            mResetFilters = resetFilters;

            BuildComponents(repSpec, out mExplanationLabel, out mResetFiltersButton);
        }

        internal void SetExplanationText(string text)
        {
            mExplanationLabel.Text = text;
        }

        internal void SetResetFiltersButtonVisibility(bool bVisible)
        {
            mResetFiltersButton.IsVisible = bVisible;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mResetFiltersButton, ResetFiltersButton_Click);
        }

        void ResetFiltersButton_Click(object sender, RoutedEventArgs e)
        {
            mResetFilters();
        }

        void BuildComponents(
            RepositorySpec repSpec,
            out TextBlock explanationLabel,
            out Button resetFiltersButton)
        {
            Spacing = 5;
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;

            explanationLabel = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            explanationLabel.FontWeight = FontWeight.DemiBold;
            explanationLabel.HorizontalAlignment = HorizontalAlignment.Center;

            TextBlock repositoryLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                repSpec == null ? string.Empty : repSpec.ToDisplayString());
            ControlBuilder.TextBlocks.AddTextDescriptorClass(repositoryLabel);
            repositoryLabel.HorizontalAlignment = HorizontalAlignment.Center;

            resetFiltersButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ResetFiltersButton));
            resetFiltersButton.Margin = ControlBuilder.Margin.DefaultTop * 2;
            resetFiltersButton.HorizontalAlignment = HorizontalAlignment.Center;
            resetFiltersButton.IsVisible = false;

            mEventExceptionsCatcher.SetClickEvent(resetFiltersButton, ResetFiltersButton_Click);

            Children.Add(explanationLabel);
            Children.Add(repositoryLabel);
            Children.Add(resetFiltersButton);
        }

        readonly Action mResetFilters;

        readonly TextBlock mExplanationLabel;
        readonly Button mResetFiltersButton;

        readonly EventExceptionsCatcher
            mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
