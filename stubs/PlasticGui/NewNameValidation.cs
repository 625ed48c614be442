// Stands in for the GUI library's check of a new name typed for an item or a sync view: a name
// that is not empty and names one item (no path separators). It closes the dialog when it passes.
namespace PlasticGui
{
    public class NewNameData
    {
        public string OldName { get; private set; }
        public string NewName { get; private set; }

        public NewNameData(string oldName, string newName)
        {
            OldName = oldName;
            NewName = newName;
        }
    }

    public static class NewNameValidation
    {
        public static void AsyncValidation(
            NewNameData data, IPlasticDialogCloser closer, IProgressControls progressControls)
        {
            if (string.IsNullOrWhiteSpace(data.NewName))
            {
                progressControls.ShowError(
                    PlasticLocalization.GetString(PlasticLocalization.Name.EmptyNameError));
                return;
            }

            if (data.NewName.IndexOfAny(PATH_SEPARATORS) >= 0)
            {
                progressControls.ShowError(PlasticLocalization.GetString(
                    PlasticLocalization.Name.InvalidNameCharsError, string.Join(" ", PATH_SEPARATORS)));
                return;
            }

            closer.CloseDialog();
        }

        static readonly char[] PATH_SEPARATORS = { '/', '\\' };
    }
}
