/*
 * Lets the user resolve a binary file conflict by picking one whole revision as the result. The
 * constructor builds a column for each revision that exists. When there is a base, it compares the
 * source and the destination with it and preselects the side that changed. Take records the choice
 * and UpdateResult mirrors it in the result label and the save button. Saving copies the chosen
 * revision's file over the result file and closes the window. Every button click goes through one
 * shared exceptions catcher.
 */
using System.IO;

using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.Client.BaseCommands.Differences;
using Codice.CM.Client.Differences.Merge;

using ImagesAvalonia.ItemPreview.Factories;

using MergetoolGui;

namespace BinaryMergeAvalonia
{
    /// <summary>
    /// Merge of a file that can't be merged by lines: the source, the base and the destination
    /// side by side, each with its size, whether it changed from the base and, for images, a
    /// preview. The result is one of them, taken whole; it is preselected when only one side
    /// changed. Saving copies it to the result file.
    /// </summary>
    internal class BinaryMergeWindow : Window
    {
        internal Button TakeSourceButton { get { return mTakeSourceButton; } }
        internal Button TakeDestinationButton { get { return mTakeDestinationButton; } }
        internal Button TakeBaseButton { get { return mTakeBaseButton; } }
        internal Button SaveButton { get { return mSaveButton; } }
        internal TextBlock ResultBlock { get { return mResultBlock; } }

        internal BinaryMergeWindow(MergeToolInfo toolInfo)
        {
            mToolInfo = toolInfo;

            Title = MergetoolLocalization.GetString(
                MergetoolLocalization.Name.MergeWindowTitle, Path.GetFileName(toolInfo.ResultFile));
            Width = 1100;
            Height = 600;

            BuildComponents();

            // Preselection needs a base to compare with; without a base nothing is taken and the
            // user must choose.
            if (toolInfo.Base != null)
            {
                bool isSourceChanged = !BinaryFileComparer.AreEqual(toolInfo.Base.FileName, toolInfo.Left.FileName);
                bool isDestinationChanged = !BinaryFileComparer.AreEqual(toolInfo.Base.FileName, toolInfo.Right.FileName);

                // A source equal to the base means only the destination changed, so the
                // destination is taken; this also covers both sides being equal to the base. If
                // the source changed but the destination did not, the source is taken. If both
                // changed, nothing is preselected.
                if (!isSourceChanged)
                    Take(toolInfo.Right);
                else if (!isDestinationChanged)
                    Take(toolInfo.Left);
            }

            // Called even when nothing was taken, so the label gets its initial text and the save
            // button starts disabled.
            UpdateResult();
        }

        /// <summary>
        /// Every way of choosing a revision goes through here, so the label and the save button
        /// never fall out of step with mTaken.
        /// </summary>
        void Take(MergeToolInfo.Revision revision)
        {
            mTaken = revision;
            UpdateResult();
        }

        /// <summary>
        /// With nothing taken the label gets an empty name and saving is disabled, which keeps
        /// SaveButton_Click from running while mTaken is null.
        /// </summary>
        void UpdateResult()
        {
            mResultBlock.Text = MergetoolLocalization.GetString(
                MergetoolLocalization.Name.ResultTitle,
                mTaken == null ? string.Empty : mTaken.SymbolicName);
            mSaveButton.IsEnabled = mTaken != null;
        }

        void TakeSourceButton_Click(object sender, RoutedEventArgs e)
        {
            Take(mToolInfo.Left);
        }

        void TakeDestinationButton_Click(object sender, RoutedEventArgs e)
        {
            Take(mToolInfo.Right);
        }

        void TakeBaseButton_Click(object sender, RoutedEventArgs e)
        {
            // The base button is only put on screen when there is a base, because AddContributor
            // skips a null revision.
            Take(mToolInfo.Base);
        }

        void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Passing true overwrites a result file that already exists.
            File.Copy(mTaken.FileName, mToolInfo.ResultFile, true);
            // A copy keeps the source's write time; the exit code looks for a newer one.
            File.SetLastWriteTimeUtc(mToolInfo.ResultFile, System.DateTime.UtcNow);
            Close();
        }

        /// <summary>
        /// Builds the three buttons, one column per revision, and a bottom bar holding the result
        /// label and the save button.
        /// </summary>
        void BuildComponents()
        {
            mTakeSourceButton = Buttons.CreateButton(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.TakeSource));
            mTakeDestinationButton = Buttons.CreateButton(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.TakeDestination));
            mTakeBaseButton = Buttons.CreateButton(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.TakeBase));
            mSaveButton = Buttons.CreatePrimaryButton(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.SaveAndExit));

            mEventExceptionsCatcher.SetClickEvent(mTakeSourceButton, TakeSourceButton_Click);
            mEventExceptionsCatcher.SetClickEvent(mTakeDestinationButton, TakeDestinationButton_Click);
            mEventExceptionsCatcher.SetClickEvent(mTakeBaseButton, TakeBaseButton_Click);
            mEventExceptionsCatcher.SetClickEvent(mSaveButton, SaveButton_Click);

            Grid contributors = new Grid();
            // Three equal columns: source in column 0, base in column 1, destination in column 2.
            contributors.ColumnDefinitions = new ColumnDefinitions("*,*,*");

            AddContributor(contributors, 0, MergetoolLocalization.Name.SourceTitle,
                mToolInfo.Left, mTakeSourceButton);
            AddContributor(contributors, 1, MergetoolLocalization.Name.BaseTitle,
                mToolInfo.Base, mTakeBaseButton);
            AddContributor(contributors, 2, MergetoolLocalization.Name.DestinationTitle,
                mToolInfo.Right, mTakeDestinationButton);

            mResultBlock = TextBlocks.CreateTextBlock();

            StackPanel bottom = new StackPanel();
            bottom.Orientation = Orientation.Horizontal;
            bottom.Spacing = 8;
            bottom.HorizontalAlignment = HorizontalAlignment.Right;
            bottom.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;
            bottom.Children.Add(mResultBlock);
            bottom.Children.Add(mSaveButton);

            DockPanel root = new DockPanel();
            // The bottom bar is added before the grid and docked at the bottom, so the grid, as
            // the DockPanel's last child, fills the remaining space.
            DockPanel.SetDock(bottom, Avalonia.Controls.Dock.Bottom);
            root.Children.Add(bottom);
            root.Children.Add(contributors);

            Content = root;
        }

        /// <summary>
        /// Adds a revision's column: its title, then for the source and the destination a size and
        /// changed line, its take button and, when one can be generated, an image preview. A null
        /// revision adds nothing.
        /// </summary>
        void AddContributor(
            Grid grid,
            int column,
            MergetoolLocalization.Name title,
            MergeToolInfo.Revision revision,
            Button takeButton)
        {
            if (revision == null)
                return;

            DockPanel panel = new DockPanel();
            panel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultAll;

            StackPanel header = new StackPanel();
            header.Spacing = 4;
            header.Children.Add(TextBlocks.CreateTextBlock(
                MergetoolLocalization.GetString(title, revision.SymbolicName)));
            // The base gets no size line; comparing it with itself would always report it as
            // unchanged.
            if (revision != mToolInfo.Base)
                header.Children.Add(TextBlocks.CreateTextBlock(GetInfo(revision.FileName)));
            header.Children.Add(takeButton);
            DockPanel.SetDock(header, Avalonia.Controls.Dock.Top);
            panel.Children.Add(header);

            // When no preview generator exists for the file's extension the preview is null and no
            // image is added.
            IImage preview = PreviewGeneratorFactory.Get()
                .GetPreviewGenerator(Path.GetExtension(revision.FileName))?.GeneratePreview(revision.FileName);
            if (preview != null)
                panel.Children.Add(new Image
                {
                    Source = preview,
                    Stretch = Stretch.Uniform,
                    StretchDirection = StretchDirection.DownOnly
                });

            Grid.SetColumn(panel, column);
            grid.Children.Add(panel);
        }

        /// <summary>
        /// Returns the file's length with the unchanged text when the file's bytes equal the
        /// base's, otherwise with the changed text; without a base the changed text is always used.
        /// </summary>
        string GetInfo(string file)
        {
            long length = new FileInfo(file).Length;

            if (mToolInfo.Base != null && BinaryFileComparer.AreEqual(mToolInfo.Base.FileName, file))
                return MergetoolLocalization.GetString(MergetoolLocalization.Name.BinaryFileUnchanged, length);

            return MergetoolLocalization.GetString(MergetoolLocalization.Name.BinaryFileChanged, length);
        }

        Button mTakeSourceButton;
        Button mTakeDestinationButton;
        Button mTakeBaseButton;
        Button mSaveButton;
        TextBlock mResultBlock;
        /// <summary>
        /// Null until a revision is preselected or chosen; the save button is enabled only while it
        /// is set.
        /// </summary>
        MergeToolInfo.Revision mTaken;

        readonly MergeToolInfo mToolInfo;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
