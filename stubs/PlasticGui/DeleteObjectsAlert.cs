// Stands in for the GUI library's texts that ask to confirm a deletion.
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui
{
    public static class DeleteObjectsAlert
    {
        // Asks to confirm deleting the given number of objects; true when the user agrees.
        public static bool ShowAlert(int objectsCount)
        {
            return GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteObjectsTitle),
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteObjectsQuestion, objectsCount),
                PlasticLocalization.GetString(PlasticLocalization.Name.DeleteButton));
        }

        public static string BuildDeleteBranchConfirmationMessage(IList<BranchInfo> branches)
        {
            if (branches.Count == 1)
            {
                return PlasticLocalization.GetString(
                    PlasticLocalization.Name.DeleteBranchConfirmation, branches[0].Name);
            }

            return PlasticLocalization.GetString(
                PlasticLocalization.Name.DeleteBranchesConfirmation,
                branches.Count,
                string.Join("\n", branches.Select(branch => branch.Name)));
        }
    }
}
