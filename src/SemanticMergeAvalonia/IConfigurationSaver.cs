/*
 * Persists the SemanticToolInfo passed in as the new configuration.
 */
using Codice.CM.SemanticMerge.Gui.Model;

namespace SemanticMergeAvalonia
{
    public interface IConfigurationSaver
    {
        void SaveConfiguration(
            SemanticToolInfo newConfiguration);
    }
}
