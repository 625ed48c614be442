// Stands in for the GUI library's interface a validation uses to close the dialog it checked.
namespace PlasticGui
{
    public interface IPlasticDialogCloser
    {
        void CloseDialog();
    }
}
