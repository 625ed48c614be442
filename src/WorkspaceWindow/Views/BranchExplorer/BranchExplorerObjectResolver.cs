/*
 * Turns one object drawn in the Branch Explorer into the repository info it stands for, using
 * Plastic.API queries against the given repository spec. Changesets, branches and labels are
 * resolved, and any other draw info, or null, gives null. A checkout changeset is built from the
 * drawn data and the repository id, not fetched by GUID. A label is fetched from the server and
 * then combined with the branch of the changeset it was drawn on.
 */
using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.Common;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    internal static class BranchExplorerObjectResolver
    {
        internal static RepObjectInfo GetRepObjectInfo(
            RepositorySpec repSpec,
            ObjectDrawInfo objectDrawInfo)
        {
            // A null draw info returns null, so callers must expect null as well as a result.
            if (objectDrawInfo == null)
                return null;

            if (objectDrawInfo is ChangesetDrawInfo)
            {
                ChangesetDrawInfo drawInfo = (ChangesetDrawInfo) objectDrawInfo;

                // For a checkout changeset, Tag is cast to BrExChangeset, so it must hold one.
                // Only the repository info is queried, to get its id.
                if (drawInfo.IsCheckoutChangeset)
                {
                    return GetCheckoutChangesetInfo(
                        Plastic.API.GetRepositoryInfo(repSpec),
                        (BrExChangeset)drawInfo.Tag);
                }

                return Plastic.API.GetChangesetInfo(
                    repSpec, drawInfo.Guid);
            }

            if (objectDrawInfo is BranchDrawInfo)
            {
                return Plastic.API.GetBranchInfo(
                    repSpec, ((BranchDrawInfo)objectDrawInfo).Guid);
            }

            if (objectDrawInfo is LabelDrawInfo)
            {
                LabelDrawInfo drawInfo = (LabelDrawInfo)objectDrawInfo;

                // Only the first label of the drawn group is resolved here. Labels must not be
                // empty, or the index throws.
                return GetMarkerExtendedInfo(drawInfo,
                    Plastic.API.GetMarkerInfo(repSpec, drawInfo.Labels[0].Id));
            }

            return null;
        }

        /// <summary>
        /// The server data comes from selectedLabel, while the branch id and name come from the
        /// drawn changeset. The GUID is looked up among the drawn labels by id.
        /// </summary>
        internal static MarkerExtendedInfo GetMarkerExtendedInfo(LabelDrawInfo drawInfo, MarkerInfo selectedLabel)
        {
            return new MarkerExtendedInfo
            {
                BranchId = drawInfo.Changeset.Branch.Id,
                BranchName = drawInfo.Changeset.Branch.Caption,
                Changeset = selectedLabel.Changeset,
                Comment = selectedLabel.Comment,
                FIdAcl = selectedLabel.FIdAcl,
                FIdOwner = selectedLabel.FIdOwner,
                UtcTimeStamp = selectedLabel.UtcTimeStamp,
                GUID = GetLabelGuid(drawInfo.Labels, selectedLabel.Id),
                Id = selectedLabel.Id,
                Name = selectedLabel.Name,
                Owner = selectedLabel.Owner,
                RepId = selectedLabel.RepId
            };
        }

        private static ChangesetInfo GetCheckoutChangesetInfo(
            RepositoryInfo repInfo, BrExChangeset checkoutBrExChangeset)
        {
            // The owner is the current user's SEID and the comment is a fixed localized name. The
            // timestamp is converted to UTC to match the other infos.
            return new ChangesetInfo
            {
                ChangesetId = checkoutBrExChangeset.Id,
                Id = checkoutBrExChangeset.ObjectId,
                GUID = checkoutBrExChangeset.Guid,
                Owner = UserInfo.Get().GetCurrentSEID(),
                Comment = PlasticLocalization.GetString(PlasticLocalization.Name.CheckoutChangesetName),
                UtcTimeStamp = checkoutBrExChangeset.TimeStamp.ToUniversalTime(),
                RepId = repInfo.Id
            };
        }

        /// <summary>
        /// Linear search that returns the first label whose id matches, or Guid.Empty when none
        /// does.
        /// </summary>
        private static System.Guid GetLabelGuid(BrExLabel[] labels, long labelId)
        {
            foreach (BrExLabel label in labels)
            {
                if (label.Id == labelId)
                    return label.Guid;
            }

            return System.Guid.Empty;
        }
    }
}
