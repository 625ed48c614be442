/*
 * Asks, through a three-button question, what to do with the diff viewer's unsaved edits before it
 * moves on. When there is nothing unsaved it returns at once without asking. Save and Don't save
 * act on the viewer and let the caller go on; any other answer sets bCanceled.
 */
using Codice.Client.Common;
using PlasticGui;

namespace PlasticAvalonia.Diff
{
    /// <summary>
    /// Before the diff viewer shows something else, asks what to do with the edits it has not
    /// saved: save them, drop them, or stay (canceled).
    /// </summary>
    internal static class DiffUnsavedChangesHandler
    {
        internal static void HandleUnsavedChanges(DiffViewer diffViewer, out bool bCanceled)
        {
            // Cleared first, so it reads false on every path that does not cancel, including the
            // one with nothing unsaved.
            bCanceled = false;

            if (!diffViewer.HasUnsavedChanges())
                return;

            GuiMessage.GuiMessageResponseButton answer = GuiMessage.ShowQuestion(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffBlockedTitle),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.DiffUnsavedChangesMessage, diffViewer.EditedFile),
                PlasticLocalization.GetString(PlasticLocalization.Name.SaveButton),
                PlasticLocalization.GetString(PlasticLocalization.Name.DoNotSaveChanges),
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));

            switch (answer)
            {
                case GuiMessage.GuiMessageResponseButton.Positive:
                    diffViewer.SaveChanges();
                    return;
                case GuiMessage.GuiMessageResponseButton.Neutral:
                    diffViewer.DiscardChanges();
                    return;
                // Covers the cancel button and any other answer, so the caller treats each of them
                // as a request to stay.
                default:
                    bCanceled = true;
                    return;
            }
        }
    }
}
