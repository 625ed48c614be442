/*
 * Displays a moved item as a centered block: a larger title, then a From row and a To row. Each
 * row has a file icon and a monospaced path in a text box. All controls are built once in the
 * constructor. SetData only replaces the icon and text of the source and destination rows, so it
 * can be called again for each new move.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;
using PlasticGui;
using Codice.CM.Common;
using AppUiFramework.Controls;

namespace PlasticAvalonia.WorkspaceWindow.Views.History.Details
{
    internal class MoveRealizationInfoDetailsPanel : StackPanel
    {
        internal MoveRealizationInfoDetailsPanel()
        {
            BuildComponents();
        }

        internal void SetData(MoveRealizationInfo moveInfo)
        {
            mSrcFilePanel.SetPath(moveInfo.SrcCmPath);
            mDstFilePanel.SetPath(moveInfo.DstCmPath);
        }

        void BuildComponents()
        {
            // Centered both ways, so the block stays in the middle of whatever space the parent
            // gives it.
            Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll * 4;
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;

            TextBlock changedTextBlock =
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.MovedItem));
            changedTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Size3);
            changedTextBlock.Margin = AppUiFramework.ControlBuilder.Margin.DefaultBottom * 3;
            changedTextBlock.HorizontalAlignment = HorizontalAlignment.Center;

            TextBlock fromTextBlock =
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.From));
            fromTextBlock.VerticalAlignment = VerticalAlignment.Center;
            fromTextBlock.FontWeight = FontWeight.SemiBold;

            TextBlock toTextBlock =
                TextBlocks.CreateTextBlock(PlasticLocalization.GetString(PlasticLocalization.Name.To));
            toTextBlock.VerticalAlignment = VerticalAlignment.Center;
            toTextBlock.FontWeight = FontWeight.SemiBold;

            DockPanel fromPanel = new DockPanel();

            DockPanel toPanel = new DockPanel()
            {
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop *2
            };

            // Gives the From and To labels a shared width, so both path columns start at the same
            // horizontal position whatever the length of the localized text.
            UniformControlWidth.MakeUniformWidths(new TextBlock[]
            {
                fromTextBlock,
                toTextBlock
            });

            mSrcFilePanel = new FilePanel()
            {
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft
            };

            mDstFilePanel = new FilePanel()
            {
                Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft
            };

            fromPanel.AddChildren(
                null,
                fromTextBlock,
                mSrcFilePanel,
                null,
                null);

            toPanel.AddChildren(
                null,
                toTextBlock,
                mDstFilePanel,
                null,
                null);

            Children.Add(changedTextBlock);
            Children.Add(fromPanel);
            Children.Add(toPanel);
        }

        FilePanel mSrcFilePanel;
        FilePanel mDstFilePanel;

        /// <summary>
        /// One path row: a 16x16 icon followed by the path text, refilled by each SetPath call.
        /// </summary>
        class FilePanel : DockPanel
        {
            internal FilePanel()
            {
                BuildComponents();
            }

            internal void SetPath(string path)
            {
                // The icon is looked up from the path itself, and the full path is shown as the
                // text.
                mFileImage.Source = PlasticImages.GetFileIcon(path);
                mFileNameLabel.Text = path;
            }

            void BuildComponents()
            {
                mFileImage = new Image
                {
                    Width = 16,
                    Height = 16,
                    VerticalAlignment = VerticalAlignment.Center
                };

                mFileNameLabel = TextBoxes.CreateSelectableLabel();
                mFileNameLabel.FontFamily = ThemeFontFamilies.GetFontFamily(ThemeFontFamilies.Name.MonospacedFont);
                mFileNameLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.MessageTextBrush);
                mFileNameLabel.VerticalContentAlignment = VerticalAlignment.Center;
                mFileNameLabel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
                // A MinHeight of 0 drops any minimum height the created text box carries, so the
                // row can be only as tall as the icon and the text need.
                mFileNameLabel.MinHeight = 0;

                this.AddChildren(
                    null,
                    mFileImage,
                    mFileNameLabel,
                    null,
                    null);
            }

            Image mFileImage;
            TextBox mFileNameLabel;
        }
    }
}
