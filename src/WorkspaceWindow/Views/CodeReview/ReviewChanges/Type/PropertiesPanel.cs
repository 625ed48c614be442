/*
 * Shows the metadata of a reviewed object: a header panel on top and the object's comment below
 * it. The comment sits in a selectable, wrapping text block that scrolls when it is long.
 * SetMetadata can be called again to swap in another object's data.
 */
using Avalonia.Controls;

using AppUiFramework.ControlBuilder;

using PlasticAvalonia.WorkspaceWindow.Views.Diff.Type;
using PlasticGui.Diff;

namespace PlasticAvalonia.WorkspaceWindow.Views.CodeReview.ReviewChanges.Type
{
    internal class PropertiesPanel : DockPanel
    {
        internal PropertiesPanel()
        {
            BuildComponents();
        }

        internal void SetMetadata(DiffViewObjectMetadata metadata)
        {
            mHeaderPanel.SetData(metadata);

            // metadata must not be null; its comment is shown as it is.
            mCommentTextBlock.Text = metadata.Comment;
        }

        void BuildComponents()
        {
            // Sets twice the default margin on every side.
            Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll * 2;

            mHeaderPanel = new HeaderPanel();

            mCommentTextBlock = TextBlocks.CreateSelectableTextBlock();
            mCommentTextBlock.TextWrapping = Avalonia.Media.TextWrapping.Wrap;

            ScrollViewer commentsScrollViewer = new ScrollViewer();
            commentsScrollViewer.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop * 2;
            commentsScrollViewer.Content = mCommentTextBlock;

            this.AddChildren(mHeaderPanel, null, commentsScrollViewer);
        }

        HeaderPanel mHeaderPanel;
        TextBlock mCommentTextBlock;
    }
}
