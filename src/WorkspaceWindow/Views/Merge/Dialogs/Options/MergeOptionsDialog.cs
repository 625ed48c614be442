/*
 * Shows a modal dialog where the user picks merge contributors, conflict resolution,
 * merge-tracking and common-ancestor options. MergeOptionsAsync builds the dialog and awaits its
 * result. The constructor builds every control first, then copies the MergeDialogParameters
 * options into them. On Save, the selections are written back into that same parameters object.
 * The dialog closes at once unless the strategy is UBaseMerge; in that case the typed ancestor
 * goes to asynchronous validation. Every handler is hooked through one EventExceptionsCatcher and
 * unhooked again in Dispose.
 */
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Merge;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Client.Differences.Merge;

namespace PlasticAvalonia.WorkspaceWindow.Views.Merge.Dialogs.Options
{
    /// <summary>
    /// The accessors expose the built controls and the parameters object. Each accessor is set
    /// before it can be read, because the only constructor is private and always runs
    /// BuildComponents.
    /// </summary>
    internal class MergeOptionsDialog : PlasticDialog, System.IDisposable
    {
        internal Button SaveButton { get { return mSaveButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        internal RadioButton MergeBothRadioButton { get { return mMergeBothRadioButton; } }
        internal RadioButton MergeFromDestinationRadioButton { get { return mMergeFromDestinationRadioButton; } }
        internal RadioButton MergeFromSourceRadioButton { get { return mMergeFromSourceRadioButton; } }

        internal RadioButton OnlyOneRadioButton { get { return mOnlyOneRadioButton; } }
        internal RadioButton ForcedRadioButton { get { return mForcedRadioButton; } }

        internal CheckBox IgnoredMergeCheckbox { get { return mIgnoredMergeCheckbox; } }

        internal RadioButton AutomaticAncestorRadioButton { get { return mAutomaticAncestorRadioButton; } }
        internal RadioButton ManualAncestorRadioButton { get { return mManualAncestorRadioButton; } }
        internal TextBox AncestorTextBox { get { return mAncestorTextBox; } }
        internal Panel AdvancedGroupPanel { get { return mAdvancedGroupPanel; } }

        /// <summary>
        /// This is the caller's own object, so the choices saved in OkButton_Clicked reach the
        /// caller through its reference.
        /// </summary>
        internal MergeDialogParameters Parameters { get { return mParameters; } }

        /// <summary>
        /// Returns true only when the dialog closes with DialogResult.Ok. Cancel, any other close
        /// and any exception all give false.
        /// </summary>
        internal static async Task<bool> MergeOptionsAsync(
            Window window,
            MergeDialogParameters mergeDialogParameters)
        {
            try
            {
                // The using block runs Dispose after the dialog closes, or when ShowDialog throws,
                // so the event handlers are always unhooked.
                using (MergeOptionsDialog dialog = new MergeOptionsDialog(mergeDialogParameters))
                {
                    DialogResult dlgResult = await dialog.ShowDialog<DialogResult>(window);

                    return dlgResult == DialogResult.Ok;
                }
            }
            catch (System.Exception ex)
            {
                // A failure while building or showing the dialog is reported and then treated like
                // a cancel.
                ExceptionsHandler.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// This is an explicit interface implementation, so only the using block in
        /// MergeOptionsAsync or an IDisposable cast reaches it. It removes the four handlers added
        /// in BuildComponents, CreateSkipMergeTrackingArea and CreateAdvancedArea.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mSaveButton, OkButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mMergeTrackingHelpButton, HelpButton_Clicked);

            mEventExceptionsCatcher.UnsetIsCheckedChangedEvent(
                mManualAncestorRadioButton, ManualAncestorRadioButton_IsCheckedChanged);
        }

        /// <summary>
        /// BuildComponents must run before SetMergeOptions, because the setters write into control
        /// fields that are created only while building.
        /// </summary>
        MergeOptionsDialog(
            MergeDialogParameters parameters)
        {
            mParameters = parameters;

            Title = PlasticLocalization.GetString(PlasticLocalization.Name.MergeDialogTitle);
            Width = DIALOG_WIDTH;

            BuildComponents();
            SetMergeOptions();
        }

        /// <summary>
        /// All six selections are saved first, so the parameters are updated even when ancestor
        /// validation follows.
        /// </summary>
        void OkButton_Clicked(object sender, System.EventArgs e)
        {
            mParameters.SaveParameters(
                mMergeBothRadioButton.IsChecked.Value,
                mMergeFromDestinationRadioButton.IsChecked.Value,
                mMergeFromSourceRadioButton.IsChecked.Value,
                mIgnoredMergeCheckbox.IsChecked.Value,
                mOnlyOneRadioButton.IsChecked.Value,
                mAutomaticAncestorRadioButton.IsChecked.Value);

            // Strategy is read after SaveParameters, so it reflects the choices just saved. Any
            // strategy other than UBaseMerge needs no typed ancestor and closes with Ok at once.
            if (mParameters.Strategy != MergeStrategy.UBaseMerge)
            {
                Close(DialogResult.Ok);
                return;
            }

            // This path does not close the dialog itself. The validation receives the dialog, the
            // typed ancestor text and the progress controls built in BuildComponents.
            MergeDialogValidation.AsyncValidation(
                mParameters, mAncestorTextBox.Text, this, mProgressControls);
        }

        void CancelButton_Clicked(object sender, System.EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void HelpButton_Clicked(object sender, RoutedEventArgs args)
        {
            GuiMessage.ShowInformation(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeTrackingHelpTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeTrackingHelpMessage));
        }

        /// <summary>
        /// The handler fires on both check and uncheck. Picking the automatic option therefore
        /// hides the explanation and disables the text box again.
        /// </summary>
        void ManualAncestorRadioButton_IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            mChangesetSpecExplanation.IsVisible = mManualAncestorRadioButton.IsChecked.Value;
            mAncestorTextBox.IsEnabled = mManualAncestorRadioButton.IsChecked.Value;
        }

        /// <summary>
        /// With null Options nothing is set here, not even the advanced-panel disabling in
        /// SetResolutionStrategyOptions. The controls keep their built state.
        /// </summary>
        void SetMergeOptions()
        {
            if (mParameters.Options == null)
                return;

            MergeDialogOptions mergeOptions = mParameters.Options;
            // One result is computed and shared by the section setters, so they agree on which
            // controls to restrict.
            bool isRegularMerge = mParameters.IsRegularMerge();

            SetMergeContributorOptions(mergeOptions, isRegularMerge);
            SetSkipMergeTrackingOptions(mergeOptions, isRegularMerge);
            SetConflictResolutionOptions(mergeOptions);

            // This setter takes the whole parameters object, because it needs Strategy and
            // AncestorSpec rather than Options.
            SetResolutionStrategyOptions(mParameters, isRegularMerge);
        }

        void SetMergeContributorOptions(
            MergeDialogOptions mergeOptions,
            bool isRegularMerge)
        {
            // For a non-regular merge only the "both" option stays selectable. The stored
            // contributor is still checked below, even when its button is disabled; for example,
            // Source leaves a disabled, checked source button.
            if (!isRegularMerge)
            {
                mMergeFromDestinationRadioButton.IsEnabled = false;
                mMergeFromSourceRadioButton.IsEnabled = false;
            }

            // A contributor value outside these three cases leaves the group untouched.
            switch (mergeOptions.Contributor)
            {
                case MergeContributorType.Both:
                    mMergeBothRadioButton.IsChecked = true;
                    break;
                case MergeContributorType.Destination:
                    mMergeFromDestinationRadioButton.IsChecked = true;
                    break;
                case MergeContributorType.Source:
                    mMergeFromSourceRadioButton.IsChecked = true;
                    break;
            }
        }

        void SetSkipMergeTrackingOptions(
            MergeDialogOptions mergeOptions,
            bool isRegularMerge)
        {
            // The checkbox is enabled only for non-regular merges, the reverse of the contributor
            // and advanced sections. Its checked state reflects the stored option either way.
            mIgnoredMergeCheckbox.IsEnabled = !isRegularMerge;
            mIgnoredMergeCheckbox.IsChecked = mergeOptions.IgnoreMergeTracking;
        }

        void SetConflictResolutionOptions(
            MergeDialogOptions mergeOptions)
        {
            // Only FindingConflicts maps to the "only one" option. Every other resolution type
            // selects the forced option.
            switch(mergeOptions.ResolutionType)
            {
                case MergeResolutionType.FindingConflicts:
                    mOnlyOneRadioButton.IsChecked = true;
                    break;
                default:
                    mForcedRadioButton.IsChecked = true;
                    break;
            }
        }

        void SetResolutionStrategyOptions(
            MergeDialogParameters parameters,
            bool isRegularMerge)
        {
            // A non-regular merge disables the whole advanced panel and skips the ancestor
            // prefill.
            if (!isRegularMerge)
            {
                mAdvancedGroupPanel.IsEnabled = false;
                return;
            }

            // The prefill needs both the UBaseMerge strategy and a non-null ancestor spec.
            // Checking the manual button raises the handler hooked in CreateAdvancedArea, which
            // enables the text box and shows the explanation. A csNumber of 42 fills the box with
            // "42".
            if (parameters.Strategy == MergeStrategy.UBaseMerge
                && parameters.AncestorSpec != null)
            {
                mManualAncestorRadioButton.IsChecked = true;
                mAncestorTextBox.Text = parameters.AncestorSpec.csNumber.ToString();
            }
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.MergeDialogTitle));
            SetExplanation(PlasticLocalization.GetString(PlasticLocalization.Name.MergeDialogExplanation));

            // The panel is kept in a field so that SetResolutionStrategyOptions can disable it
            // later. It is added after the contributors, conflict-resolution and merge-tracking
            // sections.
            mAdvancedGroupPanel = CreateAdvancedArea();

            AddComponents(
                CreateMergeContributorsArea(),
                CreateMergeConflictResolutionArea(),
                CreateSkipMergeTrackingArea(),
                mAdvancedGroupPanel);

            // The area sits at the left of the buttons row. Its progress indicator and label feed
            // the progress controls created at the end.
            ValidationArea validationArea = new ValidationArea();

            AddLeftPanelInButtonsArea(validationArea);

            mSaveButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CheckinSaveAction));
            // IsDefault lets Enter trigger Save, and IsCancel on the Cancel button lets Escape
            // trigger Cancel.
            mSaveButton.IsDefault = true;

            // Handlers are hooked through the catcher so that the same instance can unset them in
            // Dispose.
            mEventExceptionsCatcher.SetClickEvent(mSaveButton,
                new System.EventHandler<RoutedEventArgs>(OkButton_Clicked));

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;

            mEventExceptionsCatcher.SetClickEvent(mCancelButton,
                new System.EventHandler<RoutedEventArgs>(CancelButton_Clicked));

            mSaveButton.MinWidth = mCancelButton.MinWidth = 100;

            Panel rightPanel = EntriesPacker.CreateRightAlignedButtonsPanel();
            rightPanel.Margin = ControlBuilder.Margin.DialogButtonsMargin;

            AddButtons(mSaveButton, mCancelButton);

            // These controls must exist before any Save click, since OkButton_Clicked passes them
            // to validation. They receive the Save and Cancel buttons.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress,
                validationArea.Label,
                new Control[] { mSaveButton, CancelButton });
        }

        /// <summary>
        /// Builds a bold title followed by three radio buttons in one group. The labels are both,
        /// from destination and from source, in that order.
        /// </summary>
        StackPanel CreateMergeContributorsArea()
        {
            StackPanel mergeContributorsArea = new StackPanel();
            mergeContributorsArea.Margin = new Thickness(0);

            TextBlock titleLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeWhatToMergeOptionsTitle));
            titleLabel.Margin = new Thickness(0, 0, 0, 5);
            titleLabel.FontWeight = FontWeight.SemiBold;

            RadioButtonGroup mergeContributors = ControlBuilder.Buttons.CreateRadioButtonGroup(
                "MergeContributorsGroup",
                new System.Collections.Generic.List<string>
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeBothOption),
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeFromDestinationOption),
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeFromSourceOption)
                });

            // The indices follow the order of the label list, so reordering the list requires
            // updating these assignments too.
            mMergeBothRadioButton = mergeContributors.RadioButtons[0];
            mMergeFromDestinationRadioButton = mergeContributors.RadioButtons[1];
            mMergeFromSourceRadioButton = mergeContributors.RadioButtons[2];

            // HORIZONTAL_MARGIN indents each option by 30. The negative VERTICAL_MARGIN pulls it 5
            // pixels up toward the item above.
            mMergeBothRadioButton.Margin = new Thickness(HORIZONTAL_MARGIN, VERTICAL_MARGIN, 0, 0);
            mMergeFromDestinationRadioButton.Margin = new Thickness(HORIZONTAL_MARGIN, VERTICAL_MARGIN, 0, 0);
            mMergeFromSourceRadioButton.Margin = new Thickness(HORIZONTAL_MARGIN, VERTICAL_MARGIN, 0, 0);

            mergeContributorsArea.Children.Add(titleLabel);

            mergeContributorsArea.Children.Add(mMergeBothRadioButton);
            mergeContributorsArea.Children.Add(mMergeFromDestinationRadioButton);
            mergeContributorsArea.Children.Add(mMergeFromSourceRadioButton);

            return mergeContributorsArea;
        }

        StackPanel CreateMergeConflictResolutionArea()
        {
            StackPanel conflictResolutionsArea = new StackPanel();
            conflictResolutionsArea.Margin = new Thickness(0);

            TextBlock titleLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeConflictsResolutionTitle));
            titleLabel.Margin = new Thickness(0, 0, 0, 5);
            titleLabel.FontWeight = FontWeight.SemiBold;

            // The second list gives each option its comment text, in the same order as the labels.
            RadioButtonGroup conflictResolutions = ControlBuilder.Buttons.CreateRadioButtonGroup(
                "MergeConflictResolutionGroup",
                new System.Collections.Generic.List<string> {
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeOnlyOneFindConflictsOption),
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeForcedEvenIfConflictsOption) },
                new System.Collections.Generic.List<string> {
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeOnlyOneFindConflictsComment),
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeForcedEvenIfConflictsComment) });

            // Index 0 is the find-conflicts option and index 1 is the forced option, as
            // SetConflictResolutionOptions expects.
            mOnlyOneRadioButton = conflictResolutions.RadioButtons[0];
            mForcedRadioButton = conflictResolutions.RadioButtons[1];

            mOnlyOneRadioButton.Margin = new Thickness(HORIZONTAL_MARGIN, VERTICAL_MARGIN, 0, 0);
            mForcedRadioButton.Margin = new Thickness(HORIZONTAL_MARGIN, VERTICAL_MARGIN, 0, 0);

            conflictResolutionsArea.Children.Add(titleLabel);

            conflictResolutionsArea.Children.Add(mOnlyOneRadioButton);
            conflictResolutionsArea.Children.Add(mForcedRadioButton);

            return conflictResolutionsArea;
        }

        StackPanel CreateSkipMergeTrackingArea()
        {
            StackPanel skipMergeTrackingArea = new StackPanel();
            skipMergeTrackingArea.Margin = new Thickness(0);

            TextBlock titleLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeTrackingTitle));
            titleLabel.Margin = new Thickness(0, 0, 0, 5);
            titleLabel.FontWeight = FontWeight.SemiBold;

            mIgnoredMergeCheckbox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeSkipMergeTracking));

            mIgnoredMergeCheckbox.Margin = new Thickness(HORIZONTAL_MARGIN, 0, 0, 0);

            // The help button sits on the same row as the checkbox. Clicking it shows an
            // information message about merge tracking.
            mMergeTrackingHelpButton = CreateHelpButton();
            mEventExceptionsCatcher.SetClickEvent(mMergeTrackingHelpButton,
                new System.EventHandler<RoutedEventArgs>(HelpButton_Clicked));
            mMergeTrackingHelpButton.Margin = new Thickness(5, 0, 0, 0);

            skipMergeTrackingArea.Children.Add(titleLabel);

            skipMergeTrackingArea.Children.Add(EntriesPacker.CreateHPanel(0,
                new Control[]
                {
                    mIgnoredMergeCheckbox,
                    mMergeTrackingHelpButton,
                }));

            return skipMergeTrackingArea;
        }

        /// <summary>
        /// A 20-pixel minimum height fits the 14-pixel help image.
        /// </summary>
        Button CreateHelpButton()
        {
            Button helpButton = ControlBuilder.Buttons.CreateFlatButton();
            helpButton.MinHeight = 20;

            Image helpImage = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.Help, ThemeBrushes.Name.NormalFill),
                14);

            helpButton.Content = helpImage;

            return helpButton;
        }

        /// <summary>
        /// The automatic-ancestor option stands alone. The manual option shares a row with the
        /// ancestor text box and its explanation.
        /// </summary>
        StackPanel CreateAdvancedArea()
        {
            StackPanel advancedArea = new StackPanel();
            advancedArea.Margin = new Thickness(0);

            TextBlock titleLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeAdvanced));
            titleLabel.Margin = new Thickness(0, 0, 0, 5);
            titleLabel.FontWeight = FontWeight.SemiBold;

            RadioButtonGroup advancedOptions = ControlBuilder.Buttons.CreateRadioButtonGroup(
                "AdvancedGroup",
                new System.Collections.Generic.List<string>
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeAutomaticAncestor),
                    PlasticLocalization.GetString(PlasticLocalization.Name.MergeManualAncestor)
                });

            mAutomaticAncestorRadioButton = advancedOptions.RadioButtons[0];
            mManualAncestorRadioButton = advancedOptions.RadioButtons[1];

            mAutomaticAncestorRadioButton.Margin = new Thickness(HORIZONTAL_MARGIN, VERTICAL_MARGIN, 0, 0);
            mManualAncestorRadioButton.Margin = new Thickness(HORIZONTAL_MARGIN, VERTICAL_MARGIN, 0, 0);

            // The handler is hooked before SetResolutionStrategyOptions can check the manual
            // option, so a prefill from the parameters updates the text box and the explanation.
            mEventExceptionsCatcher.SetIsCheckedChangedEvent(
                mManualAncestorRadioButton,
                ManualAncestorRadioButton_IsCheckedChanged);

            mAncestorTextBox = ControlBuilder.TextBoxes.CreateTextBox();
            mAncestorTextBox.Margin = new Thickness(5, 0, 0, 0);
            mAncestorTextBox.Width = TEXTBOX_WIDTH;
            mAncestorTextBox.Height = TEXTBOX_HEIGHT;
            // The box starts disabled to match the unchecked manual option. Only the
            // IsCheckedChanged handler enables it.
            mAncestorTextBox.IsEnabled = false;

            mChangesetSpecExplanation = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.MergeAncestorChangeset));
            mChangesetSpecExplanation.Margin = new Thickness(5, 0, 0, 0);
            mChangesetSpecExplanation.VerticalAlignment = VerticalAlignment.Center;
            // The explanation starts hidden for the same reason, and it is shown together with the
            // text box.
            mChangesetSpecExplanation.IsVisible = false;

            advancedArea.Children.Add(titleLabel);

            advancedArea.Children.Add(mAutomaticAncestorRadioButton);

            advancedArea.Children.Add(EntriesPacker.CreateHPanel(0,
                new Control[]
                {
                    mManualAncestorRadioButton,
                    mAncestorTextBox,
                    mChangesetSpecExplanation
                }));

            return advancedArea;
        }

        Button mSaveButton;
        Button mCancelButton;

        RadioButton mMergeBothRadioButton;
        RadioButton mMergeFromDestinationRadioButton;
        RadioButton mMergeFromSourceRadioButton;
        CheckBox mIgnoredMergeCheckbox;
        Button mMergeTrackingHelpButton;

        RadioButton mOnlyOneRadioButton;
        RadioButton mForcedRadioButton;

        Panel mAdvancedGroupPanel;

        TextBox mAncestorTextBox;
        TextBlock mChangesetSpecExplanation;
        RadioButton mAutomaticAncestorRadioButton;
        RadioButton mManualAncestorRadioButton;

        /// <summary>
        /// The progress controls are assigned at the end of BuildComponents and read when Save is
        /// clicked.
        /// </summary>
        PlasticGui.IProgressControls mProgressControls;

        /// <summary>
        /// This field holds the caller's object, so SaveParameters results are visible to the
        /// caller.
        /// </summary>
        readonly PlasticGui.WorkspaceWindow.Merge.MergeDialogParameters mParameters;

        const int DIALOG_WIDTH = 600;

        const int HORIZONTAL_MARGIN = 30;
        /// <summary>
        /// This negative top margin tightens the spacing between stacked radio buttons.
        /// </summary>
        const int VERTICAL_MARGIN = -5;

        const int TEXTBOX_WIDTH = 150;
        const int TEXTBOX_HEIGHT = 15;

        /// <summary>
        /// The catcher records each Set call, and Dispose issues the matching Unset for each
        /// handler.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
