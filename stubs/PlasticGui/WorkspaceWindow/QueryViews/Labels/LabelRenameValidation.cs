// Stands in for the GUI library's check of a label's new name: a valid name no other label has.
using System.Collections;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Labels
{
    public static class LabelRenameValidation
    {
        public static void AsyncValidation(
            LabelRenameData data,
            IPlasticDialogCloser closer,
            IProgressControls progressControls)
        {
            ObjectNameValidation.Validate(data.NewName, () =>
            {
                QueryResult result = Plastic.API.FindQuery(
                    data.RepSpec, string.Format("find label where name='{0}'", data.NewName));

                foreach (IList rows in result.Result)
                {
                    foreach (MarkerInfo label in rows)
                    {
                        if (label.Id != data.LabelInfo.Id)
                        {
                            return PlasticLocalization.GetString(
                                PlasticLocalization.Name.LabelAlreadyExistsError, data.NewName);
                        }
                    }
                }

                return null;
            }, closer, progressControls);
        }
    }
}
