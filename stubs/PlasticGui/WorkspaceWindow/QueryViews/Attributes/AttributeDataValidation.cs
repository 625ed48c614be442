// Stands in for the GUI library's check of an attribute's name: a valid name no other attribute
// of the repository has.
using System.Collections;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.QueryViews.Attributes
{
    public static class AttributeDataValidation
    {
        public static void AsyncValidation(
            AttributeData data,
            IPlasticDialogCloser closer,
            IProgressControls progressControls)
        {
            ObjectNameValidation.Validate(data.Name, () =>
            {
                QueryResult result = Plastic.API.FindQuery(
                    data.RepSpec, string.Format("find attributetype where name='{0}'", data.Name));

                foreach (IList rows in result.Result)
                {
                    foreach (AttributeInfo attribute in rows)
                    {
                        if (data.AttributeInfo == null || attribute.Id != data.AttributeInfo.Id)
                        {
                            return PlasticLocalization.GetString(
                                PlasticLocalization.Name.AttributeAlreadyExistsError, data.Name);
                        }
                    }
                }

                return null;
            }, closer, progressControls);
        }
    }
}
