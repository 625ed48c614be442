// Stands in for the UI framework's menu of a drop-down button, built each time it opens.
using System.Collections.Generic;

using Avalonia.Controls;

namespace AppUiFramework.Controls.DropDownButton
{
    public interface IDropDownMenu
    {
        List<Control> GetItems();
        void OnClick(string tag);
    }
}
