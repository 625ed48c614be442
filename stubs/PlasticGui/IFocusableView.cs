// Stand-in for the GUI library's contract of a view that can take the keyboard focus when shown.
namespace PlasticGui
{
    public interface IFocusableView
    {
        void Focus();
    }
}
