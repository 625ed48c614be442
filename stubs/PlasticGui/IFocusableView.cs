// Stand-in for the GUI library's interface of a view that takes the keyboard focus when shown.
namespace PlasticGui
{
    public interface IFocusableView
    {
        void Focus();
    }
}
