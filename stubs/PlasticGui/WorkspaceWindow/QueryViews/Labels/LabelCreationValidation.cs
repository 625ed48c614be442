// Stands in for the GUI library's check of a label to create: a valid name no other label has.
using System.Collections;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Labels
{
    public static class LabelCreationValidation
    {
        public static void AsyncValidation(
            LabelCreationData data,
            IPlasticDialogCloser closer,
            IProgressControls progressControls)
        {
            ObjectNameValidation.Validate(data.Name, () =>
            {
                QueryResult result = Plastic.API.FindQuery(
                    data.RepSpec, string.Format("find label where name='{0}'", data.Name));

                foreach (IList rows in result.Result)
                {
                    if (rows.Count > 0)
                    {
                        return PlasticLocalization.GetString(
                            PlasticLocalization.Name.LabelAlreadyExistsError, data.Name);
                    }
                }

                return null;
            }, closer, progressControls);
        }
    }
}
