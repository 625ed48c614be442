/*
 * Shows one attribute value set on a repository object as a row made of a name label, an editable
 * value box and a remove button. The name is not part of the value data: LoadAttributeName looks
 * it up by attribute id with a background query and fills the label once it returns. Removing and
 * changing the value go through AttributesPanelOperations. Their completion callbacks tell the
 * owning IAttributesPanel to drop this row, or to re-lay out its rows, after the local value has
 * been updated. Errors from the name lookup go to the shared progress controls passed in by the
 * owner.
 */
using System;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;

using Codice.Client.Common.Threading;
using Codice.CM.Common;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Attributes;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    /// <summary>
    /// One attribute value of an object: the attribute's name, its value (Enter saves an edit)
    /// and a button that removes it from the object.
    /// </summary>
    internal class AttributePanel : DockPanel, IDisposable
    {
        /// <summary>
        /// This is implemented by the container that holds the rows. RemovePanel is called back
        /// after a remove, and ResizeAttributePanels after the name or the value changes.
        /// </summary>
        internal interface IAttributesPanel
        {
            void RemovePanel(AttributePanel attributePanel);

            // A panel whose rows share column widths lays them out again after a value changes.
            void ResizeAttributePanels()
            {
            }
        }

        internal TextBlock NameField { get { return mNameField; } }
        internal TextBox ValueField { get { return mValueField; } }
        /// <summary>
        /// The as cast gives null whenever the value field is not a DropDownTextBox.
        /// </summary>
        internal DropDownTextBox ValuesDropDown { get { return mValueField as DropDownTextBox; } }
        internal Button RemoveButton { get { return mRemoveButton; } }

        internal AttributePanel(
            RepositorySpec repSpec,
            AttributeRealizationInfo attributeRealization,
            IProgressControls progressControls,
            IAttributesPanel attributesPanel)
            : this(repSpec, attributeRealization, progressControls, attributesPanel, null, null)
        {
        }

        internal AttributePanel(
            RepositorySpec repSpec,
            AttributeRealizationInfo attributeRealization,
            IProgressControls progressControls,
            IAttributesPanel attributesPanel,
            IWorkspaceWindow workspaceWindow = null,
            Window window = null)
        {
            // The other constructor forwards here with null for the last two parameters, which are
            // not stored.
            mRepSpec = repSpec;
            mAttributeRealization = attributeRealization;
            mProgressControls = progressControls;
            mAttributesPanel = attributesPanel;

            // BuildComponents must run first, because LoadAttributeName's completion writes into
            // mNameField.
            BuildComponents();
            LoadAttributeName();
        }

        public void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mRemoveButton, RemoveButton_Click);
            mEventExceptionsCatcher.UnsetKeyDownEvent(mValueField, ValueField_KeyDown);
        }

        void RemoveButton_Click(object sender, EventArgs e)
        {
            // The panel does not remove itself. It passes a callback that asks the owner to take
            // this row out.
            AttributesPanelOperations.RemoveAttribute(
                mRepSpec, mAttributeRealization, mProgressControls,
                () => mAttributesPanel.RemovePanel(this));
        }

        void ValueField_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter with a changed text starts a save. Any other key, or Enter on an
            // unchanged value, returns without setting Handled, so the key keeps routing to other
            // handlers.
            if (e.Key != Key.Enter || mValueField.Text == mAttributeRealization.Value)
                return;

            e.Handled = true;

            // The text is captured now, so the value stored by the callback is the one that was
            // sent even if the box is edited again before the operation completes.
            string newValue = mValueField.Text;
            AttributesPanelOperations.ChangeAttributeValue(
                mRepSpec, mAttributeRealization, newValue, mProgressControls,
                () =>
                {
                    // Updating the realization makes a second Enter with the same text a no-op,
                    // because it now equals the saved value.
                    mAttributeRealization.Value = newValue;
                    mAttributesPanel.ResizeAttributePanels();
                });
        }

        void LoadAttributeName()
        {
            string name = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The attribute type is looked up by its numeric id, giving a query such as
                    // "find attributetype where id = 12".
                    QueryResult result = Plastic.API.FindQuery(mRepSpec, string.Format(
                        "find attributetype where id = {0}", mAttributeRealization.AttributeId));

                    // If several rows come back, the last name wins. If none come back, name stays
                    // null and the label is set to null.
                    foreach (AttributeInfo attribute in result.Result[0])
                        name = attribute.Name;
                },
                /*afterOperationDelegate*/ delegate
                {
                    if (waiter.Exception != null)
                    {
                        mProgressControls.ShowError(waiter.Exception.Message);
                        return;
                    }

                    mNameField.Text = name;
                    // The owner re-lays out its rows because the name column may have grown now
                    // that the real name is shown.
                    mAttributesPanel.ResizeAttributePanels();
                });
        }

        void BuildComponents()
        {
            Margin = new Thickness(2);

            mNameField = TextBlocks.CreateTextBlock();
            mNameField.VerticalAlignment = VerticalAlignment.Center;
            mNameField.Margin = new Thickness(0, 0, 5, 0);

            mValueField = TextBoxes.CreateTextBox();
            // The box starts with the stored value, which is also the baseline ValueField_KeyDown
            // compares against.
            mValueField.Text = mAttributeRealization.Value;
            mValueField.MinWidth = VALUE_MIN_WIDTH;
            mEventExceptionsCatcher.SetKeyDownEvent(mValueField, ValueField_KeyDown);

            mRemoveButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));
            mRemoveButton.Margin = new Thickness(5, 0, 0, 0);
            mEventExceptionsCatcher.SetClickEvent(mRemoveButton, RemoveButton_Click);

            // The name is docked left and the button right. The value box is added last and is not
            // docked, so the DockPanel's last-child fill gives it the remaining width.
            SetDock(mNameField, Dock.Left);
            SetDock(mRemoveButton, Dock.Right);
            Children.Add(mNameField);
            Children.Add(mRemoveButton);
            Children.Add(mValueField);
        }

        TextBlock mNameField;
        TextBox mValueField;
        Button mRemoveButton;

        readonly RepositorySpec mRepSpec;
        readonly AttributeRealizationInfo mAttributeRealization;
        readonly IProgressControls mProgressControls;
        /// <summary>
        /// This is the owner that is called back for removal and re-layout. All rows of one owner
        /// share it.
        /// </summary>
        readonly IAttributesPanel mAttributesPanel;
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const double VALUE_MIN_WIDTH = 100;
    }
}
