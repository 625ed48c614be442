// Stand-in for the GUI library's texts shown for a repository object (name, date, owner, comment).
using System.Globalization;

using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public static class RepObjectPropertiesView
    {
        public static string GetName(RepObjectInfo repObject)
        {
            if (repObject is BranchInfo)
                return ((BranchInfo)repObject).Name;

            if (repObject is ChangesetInfo)
                return ((ChangesetInfo)repObject).ChangesetId.ToString(CultureInfo.InvariantCulture);

            if (repObject is MarkerInfo)
                return ((MarkerInfo)repObject).Name;

            if (repObject is AttributeInfo)
                return ((AttributeInfo)repObject).Name;

            if (repObject is ReviewInfo)
                return ((ReviewInfo)repObject).Title;

            return string.Empty;
        }

        public static string GetCreationDateString(RepObjectInfo repObject)
        {
            return repObject.LocalTimeStamp.ToString("g", CultureInfo.CurrentCulture);
        }

        public static string GetOwner(string server, RepObjectInfo repObject)
        {
            return Plastic.API.GetUserName(server, repObject.Owner);
        }

        public static string GetComment(RepObjectInfo repObject)
        {
            return repObject.Comment ?? string.Empty;
        }
    }
}
