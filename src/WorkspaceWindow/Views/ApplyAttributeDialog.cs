/*
 * Shows a modal dialog that asks for an attribute type of a repository and a value for it, then
 * hands both back to the caller. ApplyAttributeAsync builds the dialog, waits for it to close, and
 * reads the picked attribute and the typed value. The constructor lays out the controls and then
 * starts loading the repository's attribute types. That load runs a query in a background delegate
 * and fills the combo box only after it finishes without error. The OK handler refuses to close
 * until both an attribute and a non-empty value are given.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Avalonia.Controls;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Attributes;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    /// <summary>
    /// Asks which attribute of the repository to set on an object, and its value.
    /// </summary>
    internal class ApplyAttributeDialog : PlasticDialog, IDisposable
    {
        internal ComboBox AttributesComboBox { get { return mAttributesComboBox; } }
        internal TextBox ValueEntry { get { return mValueEntry; } }
        internal TextBox NotificationLabel { get { return mProgressControls.NotificationLabel; } }
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        /// <summary>
        /// On cancel, close or error the data comes back with Result false.
        /// </summary>
        internal static async Task<ApplyAttributeData> ApplyAttributeAsync(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window)
        {
            // Any exception from building, showing or reading the dialog is routed to the shared
            // handler, and the caller gets an empty result instead of an exception.
            try
            {
                // The using block calls the explicit Dispose, which unhooks the button handlers
                // once the data has been read.
                using (ApplyAttributeDialog dialog = new ApplyAttributeDialog(repSpec))
                {
                    DialogResult dialogResult = await dialog.ShowDialog<DialogResult>(window);

                    // The controls are read after ShowDialog returns but before disposal. On
                    // cancel the picked attribute and value are still filled in, and only Result
                    // tells the caller whether to use them.
                    ApplyAttributeData result = dialog.GetData();
                    result.Result = dialogResult == DialogResult.Ok;
                    return result;
                }
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
                return new ApplyAttributeData();
            }
        }

        /// <summary>
        /// The constructor is private, so ApplyAttributeAsync is the only way to get a dialog.
        /// BuildComponents must run before LoadAttributes because the load reports through
        /// mProgressControls and fills mAttributesComboBox, and both are created in
        /// BuildComponents.
        /// </summary>
        ApplyAttributeDialog(RepositorySpec repSpec)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.AddAttributeButton);
            Width = DIALOG_WIDTH;

            BuildComponents();
            LoadAttributes(repSpec);
        }

        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);
        }

        ApplyAttributeData GetData()
        {
            ApplyAttributeData result = new ApplyAttributeData();
            // The combo box items are the attribute names in the same order as mAttributes, so the
            // selected index maps straight back to its AttributeInfo. An index of -1 means nothing
            // is picked and gives a null attribute.
            result.Attribute = mAttributesComboBox.SelectedIndex < 0 ?
                null : mAttributes[mAttributesComboBox.SelectedIndex];
            result.Value = mValueEntry.Text;
            return result;
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            // This also catches the case where loading failed: mAttributes stays empty, the combo
            // box has no items, and its index stays -1.
            if (mAttributesComboBox.SelectedIndex < 0)
            {
                mProgressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ApplyAttributeNoAttributeError));
                return;
            }

            // An empty or null value is rejected, so an OK result always carries a non-empty text.
            if (string.IsNullOrEmpty(mValueEntry.Text))
            {
                mProgressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ApplyAttributeEmptyValueError));
                return;
            }

            Close(DialogResult.Ok);
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void LoadAttributes(RepositorySpec repSpec)
        {
            mProgressControls.ShowProgress(
                PlasticLocalization.GetString(PlasticLocalization.Name.LoadingMessage));

            // Results are gathered into a local list and only published to mAttributes after
            // success. A failed query therefore leaves the previous empty list in place.
            List<AttributeInfo> attributes = new List<AttributeInfo>();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The query's first result set holds the attribute types. Each row is read as
                    // an AttributeInfo.
                    QueryResult result = Plastic.API.FindQuery(repSpec, "find attributetype");

                    foreach (AttributeInfo attribute in result.Result[0])
                        attributes.Add(attribute);
                },
                /*afterOperationDelegate*/ delegate
                {
                    // The progress indicator is hidden on both paths, so an error message replaces
                    // the loading message and does not sit beside it.
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        mProgressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    mAttributes = attributes;
                    // ConvertAll keeps the order of the list, which is what lets GetData index
                    // mAttributes with the combo box index.
                    mAttributesComboBox.ItemsSource = attributes.ConvertAll(a => a.Name);
                });
        }

        void BuildComponents()
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.AddAttributeButton));

            mAttributesComboBox = new ComboBox();
            mAttributesComboBox.MinWidth = ENTRY_WIDTH;

            mValueEntry = ControlBuilder.TextBoxes.CreateTextBox();

            AddComponents(
                EntriesPacker.CreateEntriesHPanel(
                    LABEL_WIDTH,
                    ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.AttributeLabel)),
                    mAttributesComboBox),
                EntriesPacker.CreateEntriesHPanel(
                    LABEL_WIDTH,
                    ControlBuilder.TextBlocks.CreateTextBlock(
                        PlasticLocalization.GetString(PlasticLocalization.Name.ApplyAttributeValueLabel)),
                    mValueEntry));

            ValidationArea validationArea = new ValidationArea();
            AddLeftPanelInButtonsArea(validationArea);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ApplyButton));
            // IsDefault makes Enter trigger OK, and IsCancel on the other button makes Escape
            // trigger Cancel. Both go through the same validation and close paths as clicks.
            mOkButton.IsDefault = true;
            // Handlers are attached through mEventExceptionsCatcher, and Dispose detaches them
            // through the same object.
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Click);

            AddButtons(mOkButton, mCancelButton);

            // The progress controls draw into the validation area added to the buttons row. They
            // are built last because they need mOkButton to exist.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label, mOkButton);
        }

        /// <summary>
        /// This starts as an empty list, so GetData and the index checks never see null before the
        /// load finishes.
        /// </summary>
        List<AttributeInfo> mAttributes = new List<AttributeInfo>();
        ComboBox mAttributesComboBox;
        TextBox mValueEntry;
        Button mOkButton;
        Button mCancelButton;
        ProgressControlsForDialogs mProgressControls;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int DIALOG_WIDTH = 450;
        const int LABEL_WIDTH = 100;
        const double ENTRY_WIDTH = 250;
    }
}
