// Stands in for the GUI test kit's driver interfaces of the program's windows.
namespace GuiTest.Interfaces.Plastic
{
    public interface ITesteableSwitcherWindow
    {
    }

    public interface ITesteableWindowHandler
    {
        string GetUnexpectedDisplayedMessages();
        ITesteableSwitcherWindow GetTesteableSwitcher();
    }
}
