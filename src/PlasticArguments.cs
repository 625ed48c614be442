/*
 * Parses the command line once, in the constructor, into read-only flags and values that startup
 * code reads through the properties and the HasTo methods. The three tool flags and --dark are
 * found anywhere in the array; if any tool flag is present, nothing else is parsed. Otherwise each
 * argument is classified in order: a link that PlasticLink recognises fills one link property, a
 * plain argument becomes the workspace path, and --name or --name=value sets the matching
 * property.
 */
using System;

using PlasticGui;

namespace PlasticAvalonia
{
    /// <summary>
    /// The program's command-line flags. --xmerge starts the text merge tool, which reads the
    /// rest of the line itself, as do --semanticmerge and --binmerge for the semantic and the
    /// binary merge tools; --dark picks the dark theme. The client's window takes a workspace path
    /// as its first plain argument, and --configure, --preferences, --createworkspace,
    /// --startuptest, --showview=VIEW, --annotate=REVSPEC with --annotatepath=PATH,
    /// --branchexplorer=PATH, --mergefrom=BRANCH with --mergeto=BRANCH and --commandfile=FILE.
    /// A plastic:// link argument opens what it names (see PlasticGui.PlasticLink).
    /// </summary>
    internal class PlasticArguments
    {
        internal bool LaunchXMerge { get; private set; }
        internal bool LaunchSemanticMerge { get; private set; }
        internal bool LaunchBinMerge { get; private set; }
        internal bool UseDarkTheme { get; private set; }

        internal bool IsStartupTest { get; private set; }
        internal bool AskForConfiguration { get; private set; }
        internal bool Preferences { get; private set; }
        internal bool CreateWorkspace { get; private set; }

        internal bool HasWorkspace { get { return !string.IsNullOrEmpty(WorkspacePath); } }
        internal string WorkspacePath { get; private set; }

        internal bool ShowView { get; private set; }
        internal ViewType ViewToShow { get; private set; }

        internal string Annotate { get; private set; }
        internal string AnnotatePath { get; private set; }
        internal string BranchExplorer { get; private set; }
        internal string MergeFrom { get; private set; }
        internal string MergeTo { get; private set; }

        internal bool HasCommandFile { get { return !string.IsNullOrEmpty(CommandFile); } }
        internal string CommandFile { get; private set; }

        internal string RepositoryPlasticLink { get; private set; }
        internal string FilePlasticLink { get; private set; }
        internal string DiffPlasticLink { get; private set; }
        internal string CodeReviewPlasticLink { get; private set; }

        internal PlasticArguments(string[] args)
        {
            // A null array leaves every property at its default, so every HasTo method returns
            // false.
            if (args == null)
                return;

            // Exact matches only: --XMERGE or --xmerge=1 is not found.
            LaunchXMerge = Array.IndexOf(args, "--xmerge") >= 0;
            LaunchSemanticMerge = Array.IndexOf(args, "--semanticmerge") >= 0;
            LaunchBinMerge = Array.IndexOf(args, "--binmerge") >= 0;
            UseDarkTheme = Array.IndexOf(args, "--dark") >= 0;

            // The tools read their own arguments.
            if (LaunchXMerge || LaunchSemanticMerge || LaunchBinMerge)
                return;

            // --dark and any unknown option also arrive here but match no case, so they change
            // nothing.
            foreach (string arg in args)
                ParseArgument(arg);
        }

        internal bool HasToLaunchAnnotate()
        {
            // Both values are required; --annotate without --annotatepath is ignored.
            return !string.IsNullOrEmpty(Annotate) && !string.IsNullOrEmpty(AnnotatePath);
        }

        internal bool HasToShowMerge()
        {
            // Only MergeFrom is checked, so --mergeto on its own gives false.
            return !string.IsNullOrEmpty(MergeFrom);
        }

        internal bool HasToHandlePlasticLink()
        {
            return RepositoryPlasticLink != null || FilePlasticLink != null
                || DiffPlasticLink != null || CodeReviewPlasticLink != null;
        }

        // Repository and file links may ask for the companion app.
        internal bool HasToLaunchGluon()
        {
            // mLinkForGluon holds the app parameter of the last link parsed, so with several links
            // the last one decides.
            return mLinkForGluon && (RepositoryPlasticLink != null || FilePlasticLink != null);
        }

        internal bool HasToOpenRepository()
        {
            return RepositoryPlasticLink != null;
        }

        internal bool HasToProcessFilePlasticLink()
        {
            return FilePlasticLink != null;
        }

        internal bool HasToLaunchDiff()
        {
            return DiffPlasticLink != null;
        }

        internal bool HasToLaunchCodeReview()
        {
            return CodeReviewPlasticLink != null;
        }

        void ParseArgument(string arg)
        {
            // Links are tried first, so a link argument never becomes the workspace path.
            Uri link = PlasticLink.Parse(arg);
            if (link != null)
            {
                ParseLink(arg, link);
                return;
            }

            if (!arg.StartsWith("--"))
            {
                // Only the first plain argument is kept; later ones are dropped.
                if (WorkspacePath == null)
                    WorkspacePath = arg;
                return;
            }

            // Splits at the first '=', so --commandfile=a=b gives the name --commandfile and the
            // value a=b; without '=' the value is null, and an option that takes a value then
            // stores null.
            int equalsIndex = arg.IndexOf('=');
            string name = equalsIndex < 0 ? arg : arg.Substring(0, equalsIndex);
            string value = equalsIndex < 0 ? null : arg.Substring(equalsIndex + 1);

            // Names are case-sensitive, unknown names are ignored, and a repeated option
            // overwrites the earlier value.
            switch (name)
            {
                case "--startuptest":
                    IsStartupTest = true;
                    break;
                case "--configure":
                    AskForConfiguration = true;
                    break;
                case "--preferences":
                    Preferences = true;
                    break;
                case "--createworkspace":
                    CreateWorkspace = true;
                    break;
                case "--showview":
                    ViewType viewType;
                    // A case-insensitive parse, so --showview=branchesview gives BranchesView; a
                    // failed or null value sets ShowView to false and leaves ViewToShow at the
                    // enum's default.
                    ShowView = Enum.TryParse(value, true, out viewType);
                    ViewToShow = viewType;
                    break;
                case "--annotate":
                    Annotate = value;
                    break;
                case "--annotatepath":
                    AnnotatePath = value;
                    break;
                case "--branchexplorer":
                    BranchExplorer = value;
                    break;
                case "--mergefrom":
                    MergeFrom = value;
                    break;
                case "--mergeto":
                    MergeTo = value;
                    break;
                case "--commandfile":
                    CommandFile = value;
                    break;
            }
        }

        void ParseLink(string arg, Uri link)
        {
            // Reassigned for every link, so a later link without app=gluon clears it.
            mLinkForGluon = PlasticLink.GetParameter(link, "app") == "gluon";

            // A link of any other kind sets no property, and a second link of the same kind
            // replaces the first.
            switch (PlasticLink.GetKind(link))
            {
                case PlasticLink.REPOSITORY:
                    RepositoryPlasticLink = arg;
                    break;
                case PlasticLink.FILE:
                    FilePlasticLink = arg;
                    break;
                case PlasticLink.DIFF:
                    DiffPlasticLink = arg;
                    break;
                case PlasticLink.REVIEW:
                    CodeReviewPlasticLink = arg;
                    break;
            }
        }

        bool mLinkForGluon;
    }
}
