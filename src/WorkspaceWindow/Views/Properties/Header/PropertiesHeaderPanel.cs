/*
 * Lays out a details header as a dock panel: the owner's image docked left, and a stack of the
 * title panel over a wrapped details line filling the rest. The repository spec is held both here,
 * for the owner lookup, and in the title panel, for the object link; UpdateRepositorySpec updates
 * both copies together. UpdateSelectedObject fills the title, picture and details line from one
 * object, and Clear empties all three. Dispose is passed on to the title panel.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;

using AppUiFramework.ControlBuilder;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;

namespace PlasticAvalonia.WorkspaceWindow.Views.Properties.Header
{
    /// <summary>
    /// The top of a details pane: the owner's picture, the object's title link and who created it
    /// and when.
    /// </summary>
    internal class PropertiesHeaderPanel : DockPanel, IDisposable
    {
        /// <summary>
        /// Exposed so the containing views can reach the title link and details text directly.
        /// </summary>
        internal PropertiesHeaderTitlePanel TitlePanel { get { return mTitlePanel; } }
        internal TextBlock DetailsTextBlock { get { return mDetailsTextBlock; } }

        /// <summary>
        /// avatarSize sets both width and height. The two show flags only set IsVisible, so hidden
        /// parts are still filled by UpdateSelectedObject.
        /// </summary>
        internal PropertiesHeaderPanel(
            RepositorySpec repSpec,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            int avatarSize,
            bool bIsObjectLinkClickable,
            bool bShowAvatar,
            bool bShowDetails)
        {
            mRepSpec = repSpec;

            mAvatar = new Image { Width = avatarSize, Height = avatarSize, IsVisible = bShowAvatar };
            // The right margin of 8 keeps the text from touching the picture.
            mAvatar.Margin = new Thickness(0, 0, 8, 0);
            mAvatar.VerticalAlignment = VerticalAlignment.Top;

            mTitlePanel = new PropertiesHeaderTitlePanel(repSpec, launchDiffs, bIsObjectLinkClickable);

            mDetailsTextBlock = TextBlocks.CreateTextBlock();
            mDetailsTextBlock.IsVisible = bShowDetails;
            SetDetailsTextBlockStyle(mDetailsTextBlock, new Thickness(0, 2, 0, 0));

            StackPanel textArea = new StackPanel();
            textArea.Children.Add(mTitlePanel);
            textArea.Children.Add(mDetailsTextBlock);

            // Only the avatar is docked; the text area, added last, takes the remaining space of
            // the dock panel.
            SetDock(mAvatar, Dock.Left);
            Children.Add(mAvatar);
            Children.Add(textArea);
        }

        /// <summary>
        /// Static so other header panels can give their details text the same size, wrapping and
        /// description class; the margin is the only part each caller chooses.
        /// </summary>
        internal static void SetDetailsTextBlockStyle(TextBlock textBlock, Thickness margin)
        {
            textBlock.Margin = margin;
            textBlock.FontSize = DETAILS_FONT_SIZE;
            textBlock.TextWrapping = TextWrapping.Wrap;
            TextBlocks.AddDescriptionClass(textBlock);
        }

        /// <summary>
        /// Both copies are replaced so the owner text and the object link refer to the same
        /// repository.
        /// </summary>
        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
            mTitlePanel.UpdateRepositorySpec(repSpec);
        }

        internal void Clear()
        {
            // Passing null makes the title panel empty its link and forget the object, so a later
            // click does nothing.
            mTitlePanel.UpdateSelectedObject(null);
            mDetailsTextBlock.Text = string.Empty;
            mAvatar.Source = null;
        }

        /// <summary>
        /// Without a picture of the owner, a blank one keeps the place.
        /// </summary>
        internal void UpdateSelectedObject(RepObjectInfo repObject, IImage ownerAvatar)
        {
            mTitlePanel.UpdateSelectedObject(repObject);
            mAvatar.Source = ownerAvatar ?? AppUiFramework.PlasticImages.GetImage(
                AppUiFramework.PlasticImages.Name.UserGroup);

            // The owner lookup needs the repository's server, so with no repository spec the owner
            // is left empty.
            string owner = mRepSpec == null ? string.Empty :
                RepObjectPropertiesView.GetOwner(mRepSpec.Server, repObject);

            // The line reads as the localized created-by text, the owner, a comma and the creation
            // date; with an empty owner there are two spaces before the comma.
            mDetailsTextBlock.Text = string.Format("{0} {1}, {2}",
                PlasticLocalization.GetString(PlasticLocalization.Name.CreatedBy),
                owner,
                RepObjectPropertiesView.GetCreationDateString(repObject));
        }

        /// <summary>
        /// Disposes the title panel, which in turn disposes its link label.
        /// </summary>
        public void Dispose()
        {
            mTitlePanel.Dispose();
        }

        /// <summary>
        /// Not readonly because UpdateRepositorySpec replaces it; it may be null.
        /// </summary>
        RepositorySpec mRepSpec;

        readonly Image mAvatar;
        readonly PropertiesHeaderTitlePanel mTitlePanel;
        readonly TextBlock mDetailsTextBlock;

        const double DETAILS_FONT_SIZE = 11;
    }
}
