// Stand-in for the GUI library's switch-and-shelve feature switch: when on, a switch with
// pending changes offers to shelve them (and brings them back on the way back).
namespace PlasticGui.SwitchAndShelve
{
    public interface IEnableSwitchAndShelveFeature
    {
        bool IsEnabled();
    }
}
