/*
 * Parameterless callback for a delayed notice that the selection changed.
 */
namespace PlasticAvalonia.Ui
{
    interface IDelayedSelectionDidChangeListener
    {
        void OnDelayedSelectionDidChange();
    }
}
