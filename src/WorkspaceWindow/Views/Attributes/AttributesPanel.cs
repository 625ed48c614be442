/*
 * Shows the attributes of one repository object as a vertical stack of AttributePanel rows inside
 * a scroll viewer, with an Apply button and a progress and validation area docked below. Update
 * and Refresh pass the repository spec, object id and progress controls to
 * AttributesPanelOperations. That class calls back through the IAttributesPanel members to fill
 * the rows and to enable or disable Apply. Each row uses AttributePanel.IAttributesPanel to remove
 * itself or to ask for a resize. ResizePanels splits the width between the name and value columns
 * so all rows line up. When no rows remain, the scroll viewer shows a placeholder text instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;

using Codice.CM.Common;
using Codice.Utils;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Attributes;

using PlasticAvalonia.Ui;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

namespace PlasticAvalonia.WorkspaceWindow.Views.Attributes
{
    internal class AttributesPanel : DockPanel,
                                     AttributesPanelOperations.IAttributesPanel,
                                     AttributePanel.IAttributesPanel
    {
        /// <summary>
        /// These are lower bounds for the width split: the widest measured name and value are
        /// raised to at least these values before CalculateNameAndValueFieldsWidth runs.
        /// </summary>
        internal const double NAME_FIELD_MIN_WIDTH = 50;
        internal const double VALUE_FIELD_MIN_WIDTH = 100;

        /// <summary>
        /// Id of the object whose attributes are shown; Clear sets it to -1.
        /// </summary>
        internal long ObjId { get { return mObjId; } }

        RepositorySpec mRepSpec;
        long mObjId;
        ProgressControlsForDialogs mProgressControls;

        Button mApplyAttributesButton;
        StackPanel mAttributesArea;
        ScrollViewer mScrollViewer;
        TextBlock mEmptyAttributesText;

        private readonly IWorkspaceWindow mWorkspaceWindow;
        private readonly Window mWindow;

        /// <summary>
        /// Each is added twice (once per side) to the widest measured value, so the value column
        /// makes room for the text box's inner padding and border: widest + 16 + 2.
        /// </summary>
        const int VALUE_TEXTBOX_PADDING = 8;
        const int VALUE_TEXTBOX_BORDER_THICKNESS = 1;

        /// <summary>
        /// One translator is shared by the click and property-changed subscriptions, so Dispose can
        /// unset the same handlers it set.
        /// </summary>
        readonly ProtectedEventsTranslator mEventsTranslator =
            new ProtectedEventsTranslator();

        internal AttributesPanel(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window)
        {
            mRepSpec = repSpec;
            mWorkspaceWindow = workspaceWindow;
            mWindow = window;

            // This creates the button, the stack and mProgressControls, which every later Update,
            // Refresh and fill relies on.
            BuildComponents();
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            // This only stores the spec and reloads nothing. Update ignores an unchanged id, so
            // call Refresh to reload with the new spec.
            mRepSpec = repSpec;
        }

        internal void Update(long objId)
        {
            // A repeated request for the same object does not reload; use Refresh to force a
            // reload.
            if (mObjId == objId)
                return;

            mObjId = objId;

            AttributesPanelOperations.Refresh(
                mRepSpec, mObjId, mProgressControls, this);
        }

        internal void Refresh()
        {
            AttributesPanelOperations.Refresh(
                mRepSpec, mObjId, mProgressControls, this);
        }

        internal void Clear()
        {
            // After the reset to -1, the next Update with any other id reloads.
            mObjId = -1;
            ClearAttributePanels();
        }

        internal void Dispose()
        {
            Clear();

            // Removes the handlers that CreateBottomArea and CreateAttributesArea attached.
            EventExceptionsCatcher.UnsetClickEvent(
                mApplyAttributesButton, ApplyAttributesButton_Click, mEventsTranslator);
            EventExceptionsCatcher.UnsetPropertyChangedEvent(
                mAttributesArea, AttributesArea_PropertyChanged, mEventsTranslator);
        }

        void ClearAttributePanels()
        {
            // FillTable adds only AttributePanel children, so the cast holds; each panel is
            // disposed before it is detached.
            foreach (AttributePanel panel in mAttributesArea.Children)
                panel.Dispose();

            mAttributesArea.Children.Clear();
        }

        void AttributesPanelOperations.IAttributesPanel.Fill(AttributeRealizationInfo[] attributeRealizations)
        {
            FillTable(attributeRealizations);
        }

        void AttributesPanelOperations.IAttributesPanel.EnableApplyAttributesButton()
        {
            mApplyAttributesButton.IsEnabled = true;
        }

        void AttributesPanelOperations.IAttributesPanel.DisableApplyAttributesButton()
        {
            mApplyAttributesButton.IsEnabled = false;
        }

        void AttributePanel.IAttributesPanel.ResizeAttributePanels()
        {
            ResizePanels(mAttributesArea);
        }

        void AttributePanel.IAttributesPanel.RemovePanel(AttributePanel panel)
        {
            // Resizing recomputes the column widths from the remaining rows, and shows the
            // placeholder once the last row is gone.
            mAttributesArea.Children.Remove(panel);

            ResizePanels(mAttributesArea);
        }

        /// <summary>
        /// The handler is async void, so any exception from the dialog or from the apply call is
        /// caught here and passed to GUIExceptionHandler rather than escaping the event.
        /// </summary>
        async void ApplyAttributesButton_Click(object sender, EventArgs e)
        {
            try
            {
                ApplyAttributeData applyData = await ApplyAttributeDialog.ApplyAttributeAsync(
                    mRepSpec, mWorkspaceWindow, mWindow);

                // The attribute is applied to the current mObjId, using the data the dialog
                // returned.
                AttributesPanelOperations.ApplyAttribute(
                    mRepSpec, mObjId, applyData, mProgressControls, this);
            }
            catch (Exception ex)
            {
                GUIExceptionHandler.HandleException(ex);
            }
        }

        void AttributesArea_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            // Only changes in the stack's width trigger a resize. Height-only changes, and changes
            // with no old or no new bounds, are ignored.
            if (e.Property != Visual.BoundsProperty)
                return;

            if (e.NewValue == null || e.OldValue == null)
                return;

            if (((Rect)e.NewValue).Width == ((Rect)e.OldValue).Width)
                return;

            ResizePanels(mAttributesArea);
        }

        void FillTable(AttributeRealizationInfo[] attributeRealizations)
        {
            // The old rows are disposed first, so a refill never stacks on top of the previous
            // object's rows.
            ClearAttributePanels();

            // Both a null array and an empty array show the placeholder.
            if (attributeRealizations == null || attributeRealizations.Length == 0)
            {
                ShowEmptyAttributesText();
                return;
            }

            foreach (AttributeRealizationInfo attributeRealization in attributeRealizations)
            {
                AttributePanel attributePanel = new AttributePanel(
                    mRepSpec,
                    attributeRealization,
                    mProgressControls,
                    this);

                mAttributesArea.Children.Add(attributePanel);
            }

            ResizePanels(mAttributesArea);

            // The extra bottom space goes only on the last row, and is added after the widths are
            // set.
            AddBottomMarginToLastElement(mAttributesArea);
        }

        void ResizePanels(Panel attributesArea)
        {
            if (attributesArea.Children.Count == 0)
            {
                ShowEmptyAttributesText();
                return;
            }

            // Puts the stack back as content in case the placeholder was showing.
            mScrollViewer.Content = mAttributesArea;

            List<TextBox> valueElements = new List<TextBox>();
            List<TextBlock> nameControls = new List<TextBlock>();

            foreach (AttributePanel attributePanel in attributesArea.Children)
            {
                nameControls.Add(attributePanel.NameField);
                // Rows that contain a DropDownTextBox child are measured and sized through
                // ValuesDropDown; all other rows use ValueField.
                valueElements.Add(attributePanel.Children.Any(
                        c => c is DropDownTextBox) ?
                                attributePanel.ValuesDropDown :
                                attributePanel.ValueField);
            }

            // A fixed 84 is taken off the stack's width before that width is split between the two
            // columns.
            double availableSpace = attributesArea.Bounds.Width
                - 20 - 64;

            double nameFieldMaxWidth = UniformControlWidth.GetMaxWidth(nameControls.ToArray());
            double valueFieldMaxWidth = UniformControlWidth.GetMaxWidth(valueElements.ToArray())
                                        + VALUE_TEXTBOX_PADDING * 2
                                        + VALUE_TEXTBOX_BORDER_THICKNESS * 2;

            // Example: a widest name of 30 and a widest value of 70 (70 + 18 = 88) become 50 and
            // 100 once the minimums apply.
            CalculateNameAndValueFieldsWidth(
                availableSpace,
                Math.Max(nameFieldMaxWidth, NAME_FIELD_MIN_WIDTH),
                Math.Max(valueFieldMaxWidth, VALUE_FIELD_MIN_WIDTH),
                out double nameWidth,
                out double valueWidth);

            // Every row gets the same name width and the same value width, so the columns line up.
            UniformControlWidth.MakeUniformWidths(nameWidth, nameControls.ToArray());
            UniformControlWidth.MakeUniformWidths(valueWidth, valueElements.ToArray());
        }

        /// <summary>
        /// Chooses the column widths. If both desired widths fit together, or only the name fits
        /// its one-third share, the name keeps its width and the value takes the rest. If only the
        /// value fits its two-thirds share, the value keeps its width and the name takes the rest.
        /// Otherwise the split is one third to two thirds.
        /// </summary>
        void CalculateNameAndValueFieldsWidth(
            double availableSpace,
            double nameDesiredWidth,
            double valueDesiredWidth,
            out double nameWidth,
            out double valueWidth)
        {
            var nameFallbackWidth = (1d / 3) * availableSpace;
            var valueFallbackWidth = (2d / 3) * availableSpace;
            var totalSpaceIsEnough = nameDesiredWidth + valueDesiredWidth < availableSpace;

            bool isSpaceEnoughForNameField = nameDesiredWidth <= nameFallbackWidth;
            bool isSpaceEnoughForValueField = valueDesiredWidth <= valueFallbackWidth;

            bool isNameSpaceEnoughButNotValue = !isSpaceEnoughForValueField && isSpaceEnoughForNameField;
            bool isValueSpaceEnoughButNotName = isSpaceEnoughForValueField && !isSpaceEnoughForNameField;

            // With 300 available (shares of 100 and 200): name 80 and value 250 give 80 and 220;
            // name 150 and value 180 give 120 and 180; name 150 and value 250 give 100 and 200.
            // Name 100 and value 200 sum to exactly 300, fail the strict check, and also give 100
            // and 200.
            if (totalSpaceIsEnough || isNameSpaceEnoughButNotValue)
            {
                nameWidth = nameDesiredWidth;
                valueWidth = availableSpace - nameWidth;
            }
            else if (isValueSpaceEnoughButNotName)
            {
                valueWidth = valueDesiredWidth;
                nameWidth = availableSpace - valueWidth;
            }
            else
            {
                nameWidth = nameFallbackWidth;
                valueWidth = valueFallbackWidth;
            }
        }

        void ShowEmptyAttributesText()
        {
            // The placeholder is created once and reused for later empty states.
            if (mEmptyAttributesText == null)
            {
                mEmptyAttributesText = TextBlocks.CreateLabelTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.AttributesTableNoAttributes));
                mEmptyAttributesText.HorizontalAlignment = HorizontalAlignment.Center;
                mEmptyAttributesText.VerticalAlignment = VerticalAlignment.Center;
            }

            mScrollViewer.Content = mEmptyAttributesText;
        }

        static void AddBottomMarginToLastElement(StackPanel attributesArea)
        {
            if (attributesArea.Children.Count == 0)
            {
                return;
            }

            int lastElementIndex = attributesArea.Children.Count - 1;
            Control lastAttributePanel = attributesArea.Children[lastElementIndex];

            // Adds 5 to the existing bottom margin instead of replacing it.
            lastAttributePanel.Margin = lastAttributePanel.Margin +
                                        new Thickness(0, 0, 0, 5);
        }

        void BuildComponents()
        {
            ClipToBounds = true;
            Margin = new Thickness(10, 5);

            Panel applySaveArea = CreateBottomArea();
            // The bottom area is added first and docked at the bottom. The attributes area, added
            // last, fills the remaining space as the DockPanel's last child.
            DockPanel.SetDock(applySaveArea, Dock.Bottom);
            Children.Add(applySaveArea);

            Children.Add(CreateAttributesArea());
        }

        Control CreateAttributesArea()
        {
            mScrollViewer = new ScrollViewer();

            mAttributesArea = new StackPanel();
            mAttributesArea.Orientation = Orientation.Vertical;
            // Bounds changes of the stack reach ResizePanels through
            // AttributesArea_PropertyChanged.
            EventExceptionsCatcher.SetPropertyChangedEvent(
                mAttributesArea, AttributesArea_PropertyChanged, mEventsTranslator);
            mScrollViewer.Content = mAttributesArea;
            mScrollViewer.Background =  ThemeBrushes.GetBrush(
                ThemeBrushes.Name.TableContentBrush);

            Border innerBorder = Borders.CreateBorder(
                mScrollViewer,
                new Thickness(1));
            innerBorder.Margin = new Thickness(0, 5, 0, 0);
            return innerBorder;
        }

        Panel CreateBottomArea()
        {
            DockPanel result = new DockPanel();
            mApplyAttributesButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Apply));
            EventExceptionsCatcher.SetClickEvent(
                mApplyAttributesButton, ApplyAttributesButton_Click, mEventsTranslator);
            mApplyAttributesButton.HorizontalAlignment = HorizontalAlignment.Right;

            ValidationArea validationArea = new ValidationArea();
            // These controls are handed to AttributesPanelOperations and to every AttributePanel
            // that FillTable creates.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label);

            // Docked right, the button sits at the far end, and the validation area, added after
            // it, fills the rest of the row.
            DockPanel.SetDock(mApplyAttributesButton, Dock.Right);

            result.Children.Add(mApplyAttributesButton);
            result.Children.Add(validationArea);

            return result;
        }
    }
}
