/*
 * Builds the move-detection tab of the pending changes options: a Find moved check box, three
 * matching check boxes, and a similarity slider from 40 to 100 with a percentage label beside it.
 * The constructor builds all the controls at once and keeps them in fields. The owning dialog
 * reads and writes those fields through the internal properties. Ticking Find moved enables or
 * disables the three matching check boxes and the slider, and moving the pointer on the slider
 * refreshes the label. Dispose detaches the two event handlers that building attached.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.Client.Commands;
using PlasticGui;
using AppUiFramework.ControlBuilder;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs.Options
{
    /// <summary>
    /// Stacks its child areas vertically, in the order BuildComponents adds them.
    /// </summary>
    internal class MoveDetectionView : StackPanel
    {
        /// <summary>
        /// The owning dialog loads and reads the Find moved state through this property; the field
        /// is filled by BuildComponents, which the constructor runs.
        /// </summary>
        internal CheckBox FindMovedCheckBox { get { return mFindMovedCheckBox; } }

        internal CheckBox MatchBinaryFilesCheckBox { get { return mMatchBinaryFilesCheckBox; } }
        internal CheckBox MatchTextFilesCheckBox { get { return mMatchTextFilesCheckBox; } }
        internal CheckBox PreferSameNameMatchCheckBox { get { return mPreferSameNameMatchCheckBox; } }
        internal Slider Slider { get { return mSlider; } }

        /// <summary>
        /// The event catcher comes from a field initializer, so it already exists when
        /// BuildComponents registers handlers on it here.
        /// </summary>
        internal MoveDetectionView()
        {
            BuildComponents();
        }

        /// <summary>
        /// Switches the dependent options together while Find moved itself stays enabled, so the
        /// user can turn them back on. The click handler and the dialog's SetOptions both call it,
        /// so all four controls must already have been built.
        /// </summary>
        internal void EnableFindMovedOptions(bool bEnabled)
        {
            mMatchBinaryFilesCheckBox.IsEnabled = bEnabled;
            mMatchTextFilesCheckBox.IsEnabled = bEnabled;
            mPreferSameNameMatchCheckBox.IsEnabled = bEnabled;
            mSlider.IsEnabled = bEnabled;
        }

        /// <summary>
        /// Formats the value with no fractional digits and adds a percent sign, e.g. 85 gives "85%"
        /// and 72.6 gives "73%". The slider refreshes the label only on pointer movement, so code
        /// that sets the value itself must call this.
        /// </summary>
        internal void UpdateSliderLabelValue(double value)
        {
            mSimilarityPercentageValueTextBlock.Text = value.ToString("0.") + "%";
        }

        /// <summary>
        /// Each Unset here pairs with the Set done in CreateFindMovedArea or CreatePercentageArea
        /// with the same handler. The dialog calls this from its own Dispose.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mFindMovedCheckBox, FindMovedCheckButton_Click);
            mEventExceptionsCatcher.UnsetPointerMovedEvent(
                mSlider, Slider_PointerChanged);
        }

        void Slider_PointerChanged(object sender, EventArgs e)
        {
            // Convert.ToInt32 rounds to the nearest whole number and sends halves to the even one,
            // so 72.5 shows as 72% and 73.5 as 74%.
            UpdateSliderLabelValue(Convert.ToInt32(mSlider.Value));
        }

        void FindMovedCheckButton_Click(object sender, EventArgs e)
        {
            // IsChecked is a nullable bool, and its value here is the state the click left, so
            // ticking enables the options and unticking disables them.
            EnableFindMovedOptions(mFindMovedCheckBox.IsChecked.Value);
        }

        void BuildComponents()
        {
            TextBlock firstDescriptionTextBlock =
                TextBlocks.CreateMultilineTextBlock(
                   PlasticLocalization.GetString(
                       PlasticLocalization.Name.
                           PendingChangesOptionsMoveDetectionDescription));

            TextBlock findMovedHint = PendingChangesOptionsControlBuilder.
                CreateMultilineIndentedTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.
                           PendingChangesOptionsFindMovedHelp));

            TextBlock lastDescriptionTextBlock =
                TextBlocks.CreateMultilineTextDescriptorBlock(
                   PlasticLocalization.GetString(
                       PlasticLocalization.Name.
                           PendingChangesOptionsMatchingTuneUpDescription));

            // A left margin of 50 indents the closing note further than the 25 used for the
            // percentage row.
            lastDescriptionTextBlock.Margin = new Thickness(50, 5, 0, 0);

            // The order of these adds is the top-to-bottom order on screen. The Create calls also
            // assign the fields that the properties and handlers use.
            Children.Add(firstDescriptionTextBlock);
            Children.Add(CreateFindMovedArea());
            Children.Add(findMovedHint);
            Children.Add(CreateMatchBinaryFilesArea());
            Children.Add(CreateMatchTextFilesArea());
            Children.Add(CreatePreferSameNameMatchArea());
            Children.Add(CreatePercentageArea());
            Children.Add(lastDescriptionTextBlock);
        }

        Panel CreateFindMovedArea()
        {
            mFindMovedCheckBox = PendingChangesOptionsControlBuilder.
                CreateDemiBoldCheckBox(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.
                           PendingChangesOptionsFindMoved));

            // Dispose removes this same handler with the matching Unset call.
            mEventExceptionsCatcher.SetClickEvent(
                mFindMovedCheckBox, FindMovedCheckButton_Click);

            TextBlock findMovedIndentedDescription =
                PendingChangesOptionsControlBuilder.
                    CreateMultilineIndentedTextBlock(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.
                            PendingChangesOptionsExplanationForFindMoved));

            // Unlike the three matching areas, this one uses the non-indented layout, which sets
            // Find moved apart from the options it enables.
            return PendingChangesOptionsControlBuilder.CreateNonIndentedArea(
                mFindMovedCheckBox, findMovedIndentedDescription);
        }

        Panel CreateMatchBinaryFilesArea()
        {
            mMatchBinaryFilesCheckBox = PendingChangesOptionsControlBuilder.
                CreateDemiBoldCheckBox(
                   PlasticLocalization.GetString(
                       PlasticLocalization.Name.
                           PendingChangesOptionsExtensionBinary));

            TextBlock matchBinaryDescriptionTextBlock =
                PendingChangesOptionsControlBuilder.
                    CreateMultilineIndentedTextBlock(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.
                            PendingChangesOptionsMatchingDescriptionBin));

            return PendingChangesOptionsControlBuilder.CreateIndentedArea(
                mMatchBinaryFilesCheckBox,
                matchBinaryDescriptionTextBlock);
        }

        Panel CreateMatchTextFilesArea()
        {
            mMatchTextFilesCheckBox = PendingChangesOptionsControlBuilder.
                    CreateDemiBoldCheckBox(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.
                           PendingChangesOptionsExtensionText));

            TextBlock matchTextFilesDescriptionTextBlock =
                PendingChangesOptionsControlBuilder.
                    CreateMultilineIndentedTextBlock(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.
                            PendingChangesOptionsMatchingDescriptionTxt));

            return PendingChangesOptionsControlBuilder.CreateIndentedArea(
                mMatchTextFilesCheckBox,
                matchTextFilesDescriptionTextBlock);
        }

        Panel CreatePreferSameNameMatchArea()
        {
            mPreferSameNameMatchCheckBox =
                PendingChangesOptionsControlBuilder.
                    CreateDemiBoldCheckBox(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.
                               PendingChangesOptionsPreferSameNameMatch));

            TextBlock preferSameNameMatchDescription =
                PendingChangesOptionsControlBuilder.
                    CreateMultilineIndentedTextBlock(
                       PlasticLocalization.GetString(
                           PlasticLocalization.Name.
                               PendingChangesOptionsPreferSameNameMatchHelp));

            return PendingChangesOptionsControlBuilder.CreateIndentedArea(
                mPreferSameNameMatchCheckBox, preferSameNameMatchDescription);
        }

        Panel CreatePercentageArea()
        {
            TextBlock percentageBlock =
                TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.
                           PendingChangesOptionsSimilarityPercentage));
            percentageBlock.Margin = new Thickness(25, 0, 0, 0);
            percentageBlock.FontWeight = FontWeight.SemiBold;

            mSlider = AppUiFramework.ControlBuilder.Sliders.CreateSlider();
            // The 40 to 100 range is a similarity percentage. The dialog turns it into
            // AllowedChangesPerUnit as (100 - value) / 100, so 40 becomes 0.6 and 100 becomes 0.
            mSlider.Maximum = 100;
            mSlider.Minimum = 40;
            mSlider.Width = 300;
            mEventExceptionsCatcher.SetPointerMovedEvent(
                mSlider, Slider_PointerChanged);

            // Starts empty; the dialog fills it through UpdateSliderLabelValue after it loads the
            // stored slider value.
            mSimilarityPercentageValueTextBlock =
                TextBlocks.CreateTextBlock(string.Empty);
            mSimilarityPercentageValueTextBlock.VerticalAlignment =
                Avalonia.Layout.VerticalAlignment.Center;

            return EntriesPacker.CreateHPanel(
                25,
                percentageBlock,
                mSlider,
                mSimilarityPercentageValueTextBlock);
        }

        CheckBox mFindMovedCheckBox;
        CheckBox mMatchBinaryFilesCheckBox;
        CheckBox mMatchTextFilesCheckBox;
        CheckBox mPreferSameNameMatchCheckBox;
        Slider mSlider;
        TextBlock mSimilarityPercentageValueTextBlock;
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
