/*
 * Builds one vertical stack of an image, a title, an explanation, a repository label and an action
 * row holding a reset button and a primary-action button. All are created in BuildComponents,
 * mostly hidden or empty, and the setters change their text and visibility afterwards. Which
 * constructor is used decides the form. The action constructors carry a reset delegate and a
 * repository. The image constructor carries neither. Both button clicks go through one
 * EventExceptionsCatcher, and Dispose unhooks them.
 */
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
    /// repository queried, and a button to reset the filters when filters hide the rows. The
    /// image form (a preset with nothing to list) shows an image and a title instead, and may
    /// offer one primary action.
    /// </summary>
    internal class EmptyStatePanel : StackPanel
    {
        /// <summary>
        /// The explanation stays empty and the reset button hidden until the setters change them.
        /// </summary>
        internal EmptyStatePanel(Action resetFilters, RepositorySpec repSpec)
        {
            mResetFilters = resetFilters;

            BuildComponents(null, repSpec);
        }

        // The branch explorer's panel keeps its one explanation and always offers the reset.
        internal EmptyStatePanel(string explanationText, Action resetFilters, RepositorySpec repSpec)
            : this(resetFilters, repSpec)
        {
            SetExplanationText(explanationText);
            SetResetFiltersButtonVisibility(true);
        }

        /// <summary>
        /// The image form has no reset action and no repository, so the repository label is empty.
        /// </summary>
        internal EmptyStatePanel(IImage image)
        {
            BuildComponents(image, null);
        }

        internal void SetExplanationText(string text)
        {
            mExplanationLabel.Text = text;
        }

        internal void SetTitle(string title)
        {
            mTitleLabel.Text = title;
            // A null or empty title hides the label, so no blank line takes space.
            mTitleLabel.IsVisible = !string.IsNullOrEmpty(title);
        }

        internal void SetImageHeight(double height)
        {
            mImage.Height = height;
        }

        /// <summary>
        /// Tightens the stack spacing from 5 to 2 and drops the explanation's demi-bold weight.
        /// </summary>
        internal void SetCompactStyle()
        {
            Spacing = 2;
            mExplanationLabel.FontWeight = FontWeight.Normal;
        }

        internal void SetResetFiltersButtonVisibility(bool bVisible)
        {
            mResetFiltersButton.IsVisible = bVisible;
        }

        /// <summary>
        /// Stores the delegate that a click invokes and shows the button. Nothing here hides it
        /// again.
        /// </summary>
        internal void SetPrimaryAction(string text, Action action)
        {
            mPrimaryAction = action;
            mPrimaryActionButton.Content = text;
            mPrimaryActionButton.IsVisible = true;
        }

        internal void SetPrimaryActionEmphasized(bool bEmphasized)
        {
            // Adds the "accent" style class when true and removes it when false.
            mPrimaryActionButton.Classes.Set("accent", bEmphasized);
        }

        internal void SetActionRowVisibility(bool bVisible)
        {
            // Hides or shows both buttons together, whatever their own visibility is.
            mActionRow.IsVisible = bVisible;
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            // A null repository gives an empty label.
            mRepositoryLabel.Text = repSpec == null ? string.Empty : repSpec.ToDisplayString();
        }

        /// <summary>
        /// Unhooks both click handlers set in BuildComponents. It is an ordinary internal method,
        /// not an IDisposable implementation.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mResetFiltersButton, ResetFiltersButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mPrimaryActionButton, PrimaryActionButton_Click);
        }

        void ResetFiltersButton_Click(object sender, RoutedEventArgs e)
        {
            // Calls the delegate given to the constructor.
            mResetFilters();
        }

        void PrimaryActionButton_Click(object sender, RoutedEventArgs e)
        {
            // Calls the delegate last passed to SetPrimaryAction.
            mPrimaryAction();
        }

        void BuildComponents(IImage image, RepositorySpec repSpec)
        {
            Spacing = 5;
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;

            // The image control is always created and is hidden when no image was given, so the
            // setters can use it in either form.
            mImage = ControlBuilder.Images.CreateImage(image, IMAGE_SIZE);
            mImage.HorizontalAlignment = HorizontalAlignment.Center;
            mImage.IsVisible = image != null;

            mTitleLabel = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            ControlBuilder.TextBlocks.AddH3Class(mTitleLabel);
            mTitleLabel.HorizontalAlignment = HorizontalAlignment.Center;
            mTitleLabel.IsVisible = false;

            mExplanationLabel = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            mExplanationLabel.FontWeight = FontWeight.DemiBold;
            mExplanationLabel.HorizontalAlignment = HorizontalAlignment.Center;
            mExplanationLabel.TextWrapping = TextWrapping.Wrap;

            mRepositoryLabel = ControlBuilder.TextBlocks.CreateTextBlock(string.Empty);
            ControlBuilder.TextBlocks.AddTextDescriptorClass(mRepositoryLabel);
            mRepositoryLabel.HorizontalAlignment = HorizontalAlignment.Center;
            // Going through UpdateRepositorySpec means a null repository already gives an empty
            // label.
            UpdateRepositorySpec(repSpec);

            mResetFiltersButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ResetFiltersButton));
            mResetFiltersButton.IsVisible = false;

            mPrimaryActionButton = ControlBuilder.Buttons.CreatePrimaryButton(string.Empty);
            mPrimaryActionButton.IsVisible = false;

            // Both handlers are attached here once, and Dispose removes both.
            mEventExceptionsCatcher.SetClickEvent(mResetFiltersButton, ResetFiltersButton_Click);
            mEventExceptionsCatcher.SetClickEvent(mPrimaryActionButton, PrimaryActionButton_Click);

            // Both buttons sit in one row, so SetActionRowVisibility affects them together.
            mActionRow = new StackPanel();
            mActionRow.Orientation = Orientation.Horizontal;
            mActionRow.Spacing = 5;
            mActionRow.Margin = ControlBuilder.Margin.DefaultTop * 2;
            mActionRow.HorizontalAlignment = HorizontalAlignment.Center;
            mActionRow.Children.Add(mResetFiltersButton);
            mActionRow.Children.Add(mPrimaryActionButton);

            // This order is the top-to-bottom order on screen.
            Children.Add(mImage);
            Children.Add(mTitleLabel);
            Children.Add(mExplanationLabel);
            Children.Add(mRepositoryLabel);
            Children.Add(mActionRow);
        }

        Action mPrimaryAction;

        Image mImage;
        TextBlock mTitleLabel;
        TextBlock mExplanationLabel;
        TextBlock mRepositoryLabel;
        Button mResetFiltersButton;
        Button mPrimaryActionButton;
        StackPanel mActionRow;

        readonly Action mResetFilters;

        readonly EventExceptionsCatcher
            mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// The image's size, in device-independent pixels, as given to CreateImage.
        /// </summary>
        const double IMAGE_SIZE = 48;
    }
}
