// Stands in for the UI framework's dialog host: the window's content, over which in-window dialogs
// show (a click away from one closes it when CloseOnClickAway is set).
using Avalonia.Controls;

namespace AppUiFramework.Controls.DialogHostAvalonia
{
    public class DialogHost : ContentControl
    {
        public bool CloseOnClickAway { get; set; }
    }
}
