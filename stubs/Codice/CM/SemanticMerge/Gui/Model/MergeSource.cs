// Stands in for the semantic tool's loaded contributors: each file's text and declaration tree, and the files that failed to parse or to be rebuilt from their declarations.
using System.Collections.Generic;
using System.IO;

using Codice.Tree;

namespace Codice.CM.SemanticMerge.Gui.Model
{
    public class ContributorFile
    {
        public Contributor Contributor;
        public string FileName;
        public string SymbolicName;
        public string Text;
        public Declaration Root;
    }

    public class ErrorContainer
    {
        public List<string> UnparsedFiles = new List<string>();
        public List<string> UnrebuiltFiles = new List<string>();

        public bool HasUnparsedFiles() { return UnparsedFiles.Count > 0; }
        public bool HasUnrebuiltFiles() { return UnrebuiltFiles.Count > 0; }
    }

    public class MergeSource
    {
        public Dictionary<Contributor, ContributorFile> Files = new Dictionary<Contributor, ContributorFile>();
        public ErrorContainer ErrorContainer = new ErrorContainer();

        public static MergeSource Load(ItemContributor item, IParser parser)
        {
            MergeSource result = new MergeSource();
            result.Add(Contributor.Source, item.SrcFile, item.SrcName, parser);
            result.Add(Contributor.Destination, item.DstFile, item.DstName, parser);
            if (item.BaseFile != null)
                result.Add(Contributor.Base, item.BaseFile, item.BaseName, parser);
            return result;
        }

        void Add(Contributor contributor, string fileName, string symbolicName, IParser parser)
        {
            string text = File.ReadAllText(fileName);
            Declaration root = parser.Parse(text, out string error);

            if (error != null)
                ErrorContainer.UnparsedFiles.Add(string.Format("{0}: {1}", fileName, error));
            else if (root.GetText() != text)
                ErrorContainer.UnrebuiltFiles.Add(fileName);

            Files[contributor] = new ContributorFile
            {
                Contributor = contributor,
                FileName = fileName,
                SymbolicName = symbolicName,
                Text = text,
                Root = root
            };
        }
    }
}
