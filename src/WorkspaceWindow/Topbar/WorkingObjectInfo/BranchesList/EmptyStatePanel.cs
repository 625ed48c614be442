/*
 * Shows a centered empty state with a bold title, a description and a primary button for creating
 * a branch. A click on the button asks the popup's operations to create a new branch. The name
 * passed is the filter text, read through the supplied function at click time, so it is whatever
 * is typed when the button is pressed. Dispose unhooks that click handler.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using PlasticAvalonia.WorkspaceWindow.Views;

using PlasticGui;

using System;

namespace PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList
{
  internal class EmptyStatePanel : StackPanel
  {
    internal EmptyStatePanel(
        BranchesListPopupPanel.IOperations operations,
        Func<string> fetchFilterText)
    {
      mOperations = operations;
      mFetchFilterText = fetchFilterText;

      BuildComponents(out mCreateBranchButton);
    }

    internal void Dispose()
    {
      // Passes the same handler and the same translator instance that BuildComponents registered
      // with.
      EventExceptionsCatcher.UnsetClickEvent(
          mCreateBranchButton, CreateBranchButton_Click,
          mEventsTranslator);
    }

    void CreateBranchButton_Click(object sender, RoutedEventArgs e)
    {
      // The filter text is fetched here on each click rather than stored at construction, so later
      // edits to the filter are picked up.
      mOperations.CreateNewBranch(mFetchFilterText.Invoke());
    }

    void BuildComponents(out Button createBranchButton)
    {
      Spacing = 5;

      VerticalAlignment = VerticalAlignment.Center;
      HorizontalAlignment = HorizontalAlignment.Center;

      TextBlock emptyStateTitle = TextBlocks.CreateTextBlock(
          PlasticLocalization.GetString(
              PlasticLocalization.Name.EmptyStateTitle));
      emptyStateTitle.FontWeight = FontWeight.SemiBold;

      TextBlock emptyStateDescription = TextBlocks.CreateTextBlock(
          PlasticLocalization.GetString(
              PlasticLocalization.Name.EmptyStateDescription));
      TextBlocks.AddTextDescriptorClass(emptyStateDescription);

      createBranchButton = Buttons.CreatePrimaryButton(
          PlasticLocalization.GetString(
              PlasticLocalization.Name.EmptyStateCreateBranchButton));

      // Two default top margins separate the button from the description above it.
      createBranchButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop * 2;

      emptyStateTitle.HorizontalAlignment = HorizontalAlignment.Center;
      emptyStateDescription.HorizontalAlignment = HorizontalAlignment.Center;
      createBranchButton.HorizontalAlignment = HorizontalAlignment.Center;

      EventExceptionsCatcher.SetClickEvent(
          createBranchButton, CreateBranchButton_Click,
          mEventsTranslator);

      Children.Add(emptyStateTitle);
      Children.Add(emptyStateDescription);
      Children.Add(createBranchButton);
    }

    readonly BranchesListPopupPanel.IOperations mOperations;
    readonly Func<string> mFetchFilterText;
    readonly Button mCreateBranchButton;

    /// <summary>
    /// Created at declaration, so it already exists when the constructor calls BuildComponents and
    /// registers the click.
    /// </summary>
    readonly ProtectedEventsTranslator mEventsTranslator =
      new ProtectedEventsTranslator();
  }
}
