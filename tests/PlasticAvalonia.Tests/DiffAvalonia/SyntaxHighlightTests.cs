/*
 * Checks how Language values map to TextMate grammar ids, and the order of the list of languages
 * offered.
 */
using System.Collections.Generic;
using System.Linq;

using Xunit;

using DiffAvalonia.SyntaxHighlight;
using XDiffGui.Options;

namespace PlasticAvalonia.Tests.DiffAvalonia
{
    public class SyntaxHighlightTests
    {
        /// <summary>
        /// Each case is a language whose grammar id differs from its enum name; for example,
        /// cudacpp gives "cuda-cpp" and vbscript gives "xml".
        /// </summary>
        [Theory]
        [InlineData(Language.cudacpp, "cuda-cpp")]
        [InlineData(Language.aspnet, "html")]
        [InlineData(Language.extras, "log")]
        [InlineData(Language.jupyter, "python")]
        [InlineData(Language.rstats, "r")]
        [InlineData(Language.shell, "shellscript")]
        [InlineData(Language.vbscript, "xml")]
        [InlineData(Language.objectivec, "objective-c")]
        public void GrammarIdDiffersFromTheEnumNameWhereTheMapSaysSo(Language language, string expected)
        {
            Assert.Equal(expected, TextMateLanguageId.Get(language));
        }

        [Fact]
        public void UnknownHasNoGrammarButIsStillSupported()
        {
            // unknown has no grammar id, yet it still leads the supported list.
            Assert.Null(TextMateLanguageId.Get(Language.unknown));

            List<Language> supported = TextMateSupportedLanguages.Get().ToList();

            Assert.Equal(Language.unknown, supported[0]);
            Assert.Contains(Language.csharp, supported);
            // Comparing the list with its copy sorted by numeric enum value checks that it is in
            // ascending enum order.
            Assert.Equal(supported.OrderBy(l => (int)l), supported);
        }
    }
}
