// Stand-in for the GUI library's interface of a view that can show its help panel.
namespace PlasticGui.Help
{
    public interface IHelpView
    {
        void ShowHelp();
    }
}
