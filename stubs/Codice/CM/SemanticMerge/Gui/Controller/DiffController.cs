// Stands in for the semantic tool's diff controller: loads the two files and works out their declarations' differences.
using Codice.CM.SemanticMerge.Gui.Model;

namespace Codice.CM.SemanticMerge.Gui.Controller
{
    public class DiffController
    {
        public SemanticToolInfo SemanticToolInfo { get; private set; }
        public MergeSource MergeSource { get; private set; }
        public SemanticDiffInfo DiffInfo { get; private set; }

        /// <summary>
        /// mergeSource: files already loaded, or null to load them in BuildMergeSource.
        /// </summary>
        public DiffController(SemanticToolInfo info, IParser parser, MergeSource mergeSource)
        {
            SemanticToolInfo = info;
            mParser = parser;
            MergeSource = mergeSource;
        }

        public void BuildMergeSource()
        {
            if (MergeSource == null)
                MergeSource = MergeSource.Load(SemanticToolInfo.ItemContributors[0], mParser);

            DiffInfo = SemanticDiff.Calculate(
                MergeSource.Files[Contributor.Source].Root,
                MergeSource.Files[Contributor.Destination].Root);
        }

        readonly IParser mParser;
    }
}
