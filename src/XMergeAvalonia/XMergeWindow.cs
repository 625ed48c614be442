/*
 * Builds and runs a three-way merge window. The constructor turns the merge's chunks into a
 * starting result that holds only the automatic lines, records each conflict as an empty span in
 * that result, and paints the changed regions in the source, base and destination editors.
 * Conflicts are kept in parallel lists indexed by conflict number: the chunk, its resolved flag,
 * its start and end anchors in the result, and its painted region. All of these lists are filled
 * in chunk order. The toolbar moves the current conflict with GoToConflict or fills its span with
 * TakeContributor. Saving writes the result's whole text and is refused while any conflict is
 * unresolved.
 */
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using AvaloniaEdit;
using AvaloniaEdit.Document;

using AppUiFramework.ControlBuilder;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Merge;
using MergetoolGui;
using PlasticAvalonia.Common.Avalonia;

namespace XMergeAvalonia
{
    /// <summary>
    /// Three-way merge: source, base and destination on top with their changes painted, the
    /// result below. The merge fills in what does not conflict; each conflict is resolved by
    /// taking the source, the base, the destination or both, and the result can be edited by
    /// hand before it is saved.
    /// </summary>
    internal class XMergeWindow : Window, ISavePanelListener
    {
        internal TextEditor ResultEditor { get { return mResultEditor; } }
        internal SavePanel SavePanel { get { return mSavePanel; } }
        /// <summary>
        /// Counted afresh on each read from the resolved flags, so it drops by one the first time
        /// each conflict is taken.
        /// </summary>
        internal int ConflictsLeft { get { return mResolved.FindAll(r => !r).Count; } }

        internal enum Contributor
        {
            Source,
            Base,
            Destination,
            /// <summary>
            /// Both gives the source's lines followed by the destination's, in that order.
            /// </summary>
            Both
        }

        internal XMergeWindow(MergeToolInfo toolInfo, MergeInfo mergeInfo)
        {
            mMergeInfo = mergeInfo;

            Title = MergetoolLocalization.GetString(
                MergetoolLocalization.Name.MergeWindowTitle, toolInfo.Right.SymbolicName);
            Width = 1200;
            Height = 800;

            string resultFile = toolInfo.ResultFile;
            mSourceEditor = DiffEditors.Create(mergeInfo.SourceText, resultFile, true, mSourceRenderer);
            mBaseEditor = DiffEditors.Create(mergeInfo.BaseText, resultFile, true, mBaseRenderer);
            mDestinationEditor = DiffEditors.Create(
                mergeInfo.DestinationText, resultFile, true, mDestinationRenderer);
            // BuildInitialResult must run before the anchors are made, because it fills the
            // conflict lists and the offsets that CreateConflictAnchors places in this editor's
            // document.
            mResultEditor = DiffEditors.Create(
                BuildInitialResult(mergeInfo.Chunks), resultFile, false, new DiffLinesRenderer());
            CreateConflictAnchors();
            SetRegions();

            // Made before BuildComponents, which docks it at the bottom of the window.
            mSavePanel = new SavePanel(this);
            Content = BuildComponents(toolInfo);
            // Ties the three contributor editors' scrolling together, using the per-chunk line
            // triples that SetRegions collected.
            TextEditorScrollSync.Join(mMatchingLines, mSourceEditor, mBaseEditor, mDestinationEditor);

            // With no conflicts, the toolbar stays hidden and nothing is selected; otherwise the
            // first conflict is shown.
            UpdateConflictsState();
            if (mConflicts.Count > 0)
                GoToConflict(0);
        }

        /// <summary>
        /// Replaces the result's text for a conflict with the chosen contributors' lines; the
        /// other conflicts and any hand edits around them stay where they are.
        /// </summary>
        internal void TakeContributor(int conflictIndex, Contributor contributor)
        {
            // Out-of-range indices are ignored, and this also covers a button clicked when there
            // are no conflicts.
            if (conflictIndex < 0 || conflictIndex >= mConflicts.Count)
                return;

            MergeChunk chunk = mConflicts[conflictIndex];
            string text = TextLines.Join(GetLines(chunk, contributor));

            // Takes the current offset of every conflict's anchors, which already follow any hand
            // edits. The boundaries can then be recomputed by arithmetic instead of depending on
            // how anchors at or inside the replaced span move.
            int[] starts = new int[mConflicts.Count];
            int[] ends = new int[mConflicts.Count];
            for (int i = 0; i < mConflicts.Count; i++)
            {
                starts[i] = mStarts[i].Offset;
                ends[i] = mEnds[i].Offset;
            }

            int start = starts[conflictIndex];
            // delta is the change in this span's length. For example, an empty span at 10..10
            // replaced by 5 characters gives delta 5 and a new end of 15.
            int delta = text.Length - (ends[conflictIndex] - start);
            mResultEditor.Document.Replace(start, ends[conflictIndex] - start, text);

            ends[conflictIndex] = start + text.Length;
            // Later conflicts shift by delta, including one that shared this conflict's offset.
            // With conflicts 0 and 1 both at 10, taking 5 characters into conflict 0 moves
            // conflict 1 to 15..15 rather than leaving it inside the new text. Earlier conflicts
            // keep their offsets.
            for (int i = conflictIndex + 1; i < mConflicts.Count; i++)
            {
                starts[i] += delta;
                ends[i] += delta;
            }

            // Fresh anchors replace the old ones at the computed offsets.
            for (int i = 0; i < mConflicts.Count; i++)
            {
                mStarts[i] = mResultEditor.Document.CreateAnchor(starts[i]);
                mEnds[i] = mResultEditor.Document.CreateAnchor(ends[i]);
            }

            // Any choice, even Base, counts as resolved. Taking again later replaces the whole
            // current span with the new choice.
            mResolved[conflictIndex] = true;
            UpdateConflictsState();
        }

        internal void GoToConflict(int index)
        {
            // Out-of-range indices do nothing, so Previous on the first conflict and Next on the
            // last leave the selection unchanged.
            if (index < 0 || index >= mConflicts.Count)
                return;

            mCurrentConflict = index;
            // A conflict's region index differs from its conflict index, because non-conflicting
            // changes are regions too.
            int region = mConflictRegions[index];
            mSourceRenderer.SetCurrentRegion(region);
            mBaseRenderer.SetCurrentRegion(region);
            mDestinationRenderer.SetCurrentRegion(region);

            // Only the base editor is scrolled here, to the region's first base line; the source
            // and destination editors were tied to it through TextEditorScrollSync in the
            // constructor.
            DiffEditors.ScrollToLine(mBaseEditor, mRegionBaseLines[region]);
            mResultEditor.ScrollToLine(mResultEditor.Document.GetLineByOffset(
                mStarts[index].Offset).LineNumber);

            // Redraws the painted layers so that the current region set above shows.
            mSourceEditor.TextArea.TextView.InvalidateLayer(mSourceRenderer.Layer);
            mBaseEditor.TextArea.TextView.InvalidateLayer(mBaseRenderer.Layer);
            mDestinationEditor.TextArea.TextView.InvalidateLayer(mDestinationRenderer.Layer);

            UpdateConflictsState();
        }

        void ISavePanelListener.OnSaveAndExitButtonClicked()
        {
            // Saving is refused, and the window stays open, while any conflict is unresolved.
            if (ConflictsLeft > 0)
                return;

            // Writes the result editor's text as it stands, hand edits included.
            mMergeInfo.SaveResult(mResultEditor.Document.Text);
            Close();
        }

        static IList<string> GetLines(MergeChunk chunk, Contributor contributor)
        {
            switch (contributor)
            {
                case Contributor.Source:
                    return chunk.SourceLines;
                case Contributor.Base:
                    return chunk.BaseLines;
                case Contributor.Destination:
                    return chunk.DestinationLines;
                // Both, and any value not matched above, gives a new list of source lines followed
                // by destination lines, so the chunk's own lists are left unchanged.
                default:
                    List<string> both = new List<string>(chunk.SourceLines);
                    both.AddRange(chunk.DestinationLines);
                    return both;
            }
        }

        /// <summary>
        /// Only the automatic lines of non-conflicting chunks go into the text. Each conflict adds
        /// no lines; it is recorded as unresolved, together with the running offset, which sums the
        /// lengths of the automatic lines placed before it.
        /// </summary>
        string BuildInitialResult(IList<MergeChunk> chunks)
        {
            List<string> lines = new List<string>();
            int offset = 0;

            foreach (MergeChunk chunk in chunks)
            {
                if (chunk.IsConflict)
                {
                    mConflicts.Add(chunk);
                    mConflictOffsets.Add(offset);
                    mResolved.Add(false);
                    continue;
                }

                foreach (string line in chunk.AutomaticLines)
                {
                    lines.Add(line);
                    offset += line.Length;
                }
            }

            return TextLines.Join(lines);
        }

        /// <summary>
        /// Puts a start and an end anchor at each recorded offset, so every conflict begins as an
        /// empty span that TakeContributor later fills.
        /// </summary>
        void CreateConflictAnchors()
        {
            foreach (int offset in mConflictOffsets)
            {
                mStarts.Add(mResultEditor.Document.CreateAnchor(offset));
                mEnds.Add(mResultEditor.Document.CreateAnchor(offset));
            }
        }

        /// <summary>
        /// Paints each changed region on the side that changed it, and conflicts on all three.
        /// </summary>
        void SetRegions()
        {
            List<DiffLinesRenderer.Region> source = new List<DiffLinesRenderer.Region>();
            List<DiffLinesRenderer.Region> baseRegions = new List<DiffLinesRenderer.Region>();
            List<DiffLinesRenderer.Region> destination = new List<DiffLinesRenderer.Region>();

            int sourceLine = 0;
            int baseLine = 0;
            int destinationLine = 0;

            foreach (MergeChunk chunk in mMergeInfo.Chunks)
            {
                // Records one triple of starting lines per chunk, in source, base, destination
                // order, for TextEditorScrollSync.
                mMatchingLines.Add(new int[] { sourceLine, baseLine, destinationLine });

                // Every changed chunk adds one region to each of the three lists, even where that
                // side is painted transparent, so a region index means the same chunk in all three
                // renderers.
                if (chunk.Type != MergeChunk.ChunkType.Unchanged)
                {
                    // A side is painted unless the chunk's type says only the other side changed;
                    // conflicts and any other changed type paint both sides.
                    bool inSource = chunk.Type != MergeChunk.ChunkType.ChangedInDestination;
                    bool inDestination = chunk.Type != MergeChunk.ChunkType.ChangedInSource;
                    Avalonia.Media.IBrush brush = chunk.IsConflict ?
                        DiffEditors.ConflictBrush : DiffEditors.ChangedBrush;

                    // source.Count before the Add is the index the new region will get.
                    if (chunk.IsConflict)
                        mConflictRegions.Add(source.Count);
                    // Indexed by region, and read by GoToConflict for scrolling.
                    mRegionBaseLines.Add(baseLine);

                    source.Add(new DiffLinesRenderer.Region(
                        sourceLine, chunk.SourceLines.Count, inSource ? brush : Transparent));
                    baseRegions.Add(new DiffLinesRenderer.Region(
                        baseLine, chunk.BaseLines.Count, brush));
                    destination.Add(new DiffLinesRenderer.Region(
                        destinationLine, chunk.DestinationLines.Count, inDestination ? brush : Transparent));
                }

                // The counters advance over every chunk, changed or not. After an unchanged chunk
                // of 3 lines on each side and a ChangedInSource chunk with 2 source, 1 base and 1
                // destination line, the next chunk starts at source 5, base 4 and destination 4.
                sourceLine += chunk.SourceLines.Count;
                baseLine += chunk.BaseLines.Count;
                destinationLine += chunk.DestinationLines.Count;
            }

            mSourceRenderer.SetRegions(source);
            mBaseRenderer.SetRegions(baseRegions);
            mDestinationRenderer.SetRegions(destination);
        }

        /// <summary>
        /// Puts the three contributors side by side with splitters, the conflict toolbar and a
        /// splitter under them, and the result below.
        /// </summary>
        Control BuildComponents(MergeToolInfo toolInfo)
        {
            Grid contributors = new Grid();
            contributors.ColumnDefinitions = new ColumnDefinitions("*,4,*,4,*");
            AddColumn(contributors, 0, DiffEditors.WithTitle(MergetoolLocalization.GetString(
                MergetoolLocalization.Name.SourceTitle, toolInfo.Left.SymbolicName), mSourceEditor));
            AddColumn(contributors, 1, new GridSplitter());
            AddColumn(contributors, 2, DiffEditors.WithTitle(MergetoolLocalization.GetString(
                MergetoolLocalization.Name.BaseTitle,
                toolInfo.Base == null ? string.Empty : toolInfo.Base.SymbolicName), mBaseEditor));
            AddColumn(contributors, 3, new GridSplitter());
            AddColumn(contributors, 4, DiffEditors.WithTitle(MergetoolLocalization.GetString(
                MergetoolLocalization.Name.DestinationTitle, toolInfo.Right.SymbolicName),
                mDestinationEditor));

            Control result = DiffEditors.WithTitle(MergetoolLocalization.GetString(
                MergetoolLocalization.Name.ResultTitle, toolInfo.ResultFile), mResultEditor);

            Grid panes = new Grid();
            panes.RowDefinitions = new RowDefinitions("*,Auto,4,*");
            Control toolbar = BuildConflictToolbar();
            GridSplitter splitter = new GridSplitter();
            // contributors gets no row setting and so sits in row 0; the toolbar's Auto row takes
            // only its own height.
            Grid.SetRow(toolbar, 1);
            Grid.SetRow(splitter, 2);
            Grid.SetRow(result, 3);
            panes.Children.Add(contributors);
            panes.Children.Add(toolbar);
            panes.Children.Add(splitter);
            panes.Children.Add(result);

            // The save panel is added first and docked to the bottom; the panes, added last, fill
            // the space left.
            DockPanel.SetDock(mSavePanel, Dock.Bottom);
            DockPanel content = new DockPanel();
            content.Children.Add(mSavePanel);
            content.Children.Add(panes);
            return content;
        }

        Control BuildConflictToolbar()
        {
            mConflictTextBlock = TextBlocks.CreateTextBlock();
            mConflictTextBlock.VerticalAlignment = VerticalAlignment.Center;

            StackPanel result = new StackPanel();
            result.Orientation = Orientation.Horizontal;
            result.Spacing = 5;
            result.Margin = new Thickness(5);
            result.Children.Add(mConflictTextBlock);
            // Each handler reads mCurrentConflict when clicked, not when built, so the buttons act
            // on whichever conflict is current at that moment.
            result.Children.Add(CreateButton(MergetoolLocalization.Name.PreviousConflict,
                () => GoToConflict(mCurrentConflict - 1)));
            result.Children.Add(CreateButton(MergetoolLocalization.Name.NextConflict,
                () => GoToConflict(mCurrentConflict + 1)));
            result.Children.Add(CreateButton(MergetoolLocalization.Name.TakeSource,
                () => TakeContributor(mCurrentConflict, Contributor.Source)));
            result.Children.Add(CreateButton(MergetoolLocalization.Name.TakeBase,
                () => TakeContributor(mCurrentConflict, Contributor.Base)));
            result.Children.Add(CreateButton(MergetoolLocalization.Name.TakeDestination,
                () => TakeContributor(mCurrentConflict, Contributor.Destination)));
            result.Children.Add(CreateButton(MergetoolLocalization.Name.TakeBoth,
                () => TakeContributor(mCurrentConflict, Contributor.Both)));
            // Hidden when the merge has no conflicts.
            result.IsVisible = mConflicts.Count > 0;
            return result;
        }

        Button CreateButton(MergetoolLocalization.Name text, System.Action action)
        {
            Button result = Buttons.CreateButton(MergetoolLocalization.GetString(text));
            result.Click += (object sender, RoutedEventArgs e) => action();
            return result;
        }

        static void AddColumn(Grid grid, int column, Control control)
        {
            Grid.SetColumn(control, column);
            grid.Children.Add(control);
        }

        void UpdateConflictsState()
        {
            // The null checks let this run before the toolbar and save panel exist. The position
            // is passed 1-based, together with the total count, to the localized text.
            if (mConflictTextBlock != null && mConflicts.Count > 0)
                mConflictTextBlock.Text = MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.ConflictPosition,
                    mCurrentConflict + 1, mConflicts.Count);

            mSavePanel?.UpdateConflictsLeft(ConflictsLeft);
        }

        /// <summary>
        /// Paint for the side of a changed chunk that did not change, keeping the three region
        /// lists aligned.
        /// </summary>
        static readonly Avalonia.Media.IBrush Transparent = Avalonia.Media.Brushes.Transparent;

        TextBlock mConflictTextBlock;
        /// <summary>
        /// Index into mConflicts of the conflict shown; it stays 0 when there are none.
        /// </summary>
        int mCurrentConflict;

        readonly MergeInfo mMergeInfo;
        readonly TextEditor mSourceEditor;
        readonly TextEditor mBaseEditor;
        readonly TextEditor mDestinationEditor;
        readonly TextEditor mResultEditor;
        readonly SavePanel mSavePanel;
        readonly DiffLinesRenderer mSourceRenderer = new DiffLinesRenderer();
        readonly DiffLinesRenderer mBaseRenderer = new DiffLinesRenderer();
        readonly DiffLinesRenderer mDestinationRenderer = new DiffLinesRenderer();

        /// <summary>
        /// mConflicts, mConflictOffsets, mResolved, mStarts and mEnds are parallel lists indexed by
        /// conflict number, in chunk order.
        /// </summary>
        readonly List<MergeChunk> mConflicts = new List<MergeChunk>();
        readonly List<int> mConflictOffsets = new List<int>();
        readonly List<bool> mResolved = new List<bool>();
        /// <summary>
        /// mConflictRegions maps a conflict number to a region index, and mRegionBaseLines maps a
        /// region index to its first base line.
        /// </summary>
        readonly List<int> mConflictRegions = new List<int>();
        readonly List<int> mRegionBaseLines = new List<int>();
        readonly List<int[]> mMatchingLines = new List<int[]>();
        /// <summary>
        /// Start and end of each conflict's span in the result document, rebuilt on every
        /// TakeContributor.
        /// </summary>
        readonly List<TextAnchor> mStarts = new List<TextAnchor>();
        readonly List<TextAnchor> mEnds = new List<TextAnchor>();
    }
}
