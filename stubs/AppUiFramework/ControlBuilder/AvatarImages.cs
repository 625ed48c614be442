// Stands in for the UI framework's avatar factory: a user's avatar of a given size.
using AppUiFramework.Controls;

namespace AppUiFramework.ControlBuilder
{
    public static class AvatarImages
    {
        public static AvatarImage Create(string userName, int size)
        {
            AvatarImage result = new AvatarImage();
            result.UserName = userName;
            result.Width = size;
            result.Height = size;
            return result;
        }
    }
}
