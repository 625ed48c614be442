/*
 * A fixed notice for draft merge requests: an info icon and a localized title side by side, with a
 * localized description below. Everything is built once in the constructor and the section keeps
 * no state; InProgressMergeRequestStatusPanel shows or hides it from the request status.
 */
using Avalonia.Controls;

using Codice.CM.Common;
using PlasticGui;
using AppUiFramework;
using AppUiFramework.Theme;

namespace PlasticAvalonia.WorkspaceWindow.Views.MergeRequest.Conversation.ConversationDetails.MergeRequestStatusPanel
{
    internal class DraftSection : StackPanel
    {
        internal DraftSection(
            bool isForMergeRequestWindow)
        {
            BuildComponents(isForMergeRequestWindow);
        }

        void BuildComponents(
            bool isForMergeWindow)
        {
            Image conflictsIcon = MergeRequestStatusSectionBuilder.CreateStatusIcon();
            conflictsIcon.Source = PlasticImages.GetImage(
                PlasticImages.Name.StatusInfoMedium,
                ThemeBrushes.Name.DarkInfoIcon);

            // Uses the larger title style in the merge window and the smaller one elsewhere.
            TextBlock titleTextBlock = MergeRequestStatusSectionBuilder.CreateSectionTitleTextBlock(
                isForMergeWindow);
            titleTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.DraftSectionTitle);

            DockPanel titleContainer = new DockPanel();
            titleContainer.AddChildren(left: new Control[] { conflictsIcon, titleTextBlock });

            TextBlock descriptionTextBlock = MergeRequestStatusSectionBuilder.BuildDescriptionTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.DraftSectionDescription));
            // Indents the description so it starts under the title text, not under the icon.
            descriptionTextBlock.Margin = MergeRequestStatusSectionBuilder.BuildDescriptionMargin();

            Children.Add(titleContainer);
            Children.Add(descriptionTextBlock);
        }
    }
}
