// Stands in for the merge tools' text operations of an editor that the context menus call: the
// selection kept to diff with a later one.
using Codice.CM.Client.Gui;

namespace MergetoolGui
{
    public interface ITextEditorOperations
    {
        bool HasSelectedText();
        bool ExistsPreviousSelection();
        void AddSelectedTextToDiffSelection();
        void DiffSelectedTextWithPreviousSelection(SaveGuiClientConfig config);
    }
}
