/*
 * Shows a centred "no branches" message. When a create-branch callback is supplied, it also shows
 * a hint and a primary button that calls that callback with text taken from the filter-text
 * callback. Both callbacks are optional, and without the create callback the panel holds only the
 * message and registers no click handler. Dispose unregisters the handler and does nothing when no
 * button was built.
 */
using System;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchesList;

namespace PlasticAvalonia.WorkspaceWindow.BranchesList
{
    internal class EmptyStatePanel : StackPanel
    {
        internal EmptyStatePanel(
            Func<string> fetchFilterText = null,
            Action<string> onCreateBranch = null)
        {
            mFetchFilterText = fetchFilterText;
            mOnCreateBranch = onCreateBranch;

            BuildComponents(
                out mCreateBranchButton);
        }

        internal void Dispose()
        {
            if (mCreateBranchButton == null)
                return;

            mEventExceptionsCatcher.UnsetClickEvent(mCreateBranchButton, CreateBranchButton_Click);
        }

        void CreateBranchButton_Click(
            object sender,
            RoutedEventArgs e)
        {
            // A missing filter-text callback, or a null result from it, becomes an empty string,
            // so the create callback never receives null.
            mOnCreateBranch?.Invoke(
                mFetchFilterText?.Invoke() ?? string.Empty);
        }

        void BuildComponents(
            out Button createBranchButton)
        {
            Spacing = 5;
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;

            TextBlock noBranchesLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchesListEmptyState));
            noBranchesLabel.FontWeight = FontWeight.DemiBold;
            noBranchesLabel.HorizontalAlignment = HorizontalAlignment.Center;
            Children.Add(noBranchesLabel);

            // The create callback field must already be set at this point, which is why the
            // constructor assigns the fields before building the components.
            if (mOnCreateBranch == null)
            {
                createBranchButton = null;
                return;
            }

            TextBlock tryChangingFilterLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.BranchesListEmptyStateTry));

            ControlBuilder.TextBlocks.AddTextDescriptorClass(
                tryChangingFilterLabel);
            tryChangingFilterLabel.HorizontalAlignment = HorizontalAlignment.Center;

            createBranchButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CreateNewBranchBtn));
            createBranchButton.Margin = ControlBuilder.Margin.DefaultTop * 2;
            createBranchButton.HorizontalAlignment = HorizontalAlignment.Center;

            // The handler is registered through the exception catcher so that Dispose can remove
            // it through the same object.
            mEventExceptionsCatcher.SetClickEvent(createBranchButton, CreateBranchButton_Click);

            Children.Add(tryChangingFilterLabel);
            Children.Add(createBranchButton);
        }

        readonly Func<string> mFetchFilterText;
        readonly Action<string> mOnCreateBranch;

        readonly Button mCreateBranchButton;

        readonly EventExceptionsCatcher
            mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
