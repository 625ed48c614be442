// Stands in for the GUI test kit's driver interface of a message box.
namespace GuiTest.Interfaces.Plastic
{
    public interface ITesteablePlasticAlert
    {
        void ClickOkButton();
        void ClickNoButton();
        void ClickYesButton();
        void ClickDeleteFromDiskButton();
        void ClickDoNoDeleteFromDiskButton();
        void ClickDeleteButton();
        void ClickCancelButton();
        void ClickCloseButton();
        void ClickSwitchButton();
        void ClickUndoButton();
        void ClickApplyButton();
        void ClickCheckinButton();
        void ClickShelveButton();
        void ClickMergeButton();
        void ClickViewChanges();
        void ClickConfirmSwitch();
    }
}
