// Stands in for the client configuration's entry of an extension: the assembly that holds it.
namespace Codice.Client.Common
{
    public class ExtensionConfig
    {
        public string AssemblyFile { get; set; }
    }
}
