// Stands in for the UI framework's watch over the dialogs on screen, used by GUI tests.
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;

namespace AppUiFramework
{
    public class DialogHandler
    {
        /// <summary>
        /// The dialog opened last among those still on screen, or null.
        /// </summary>
        public static Window GetActiveDialog()
        {
            return PlasticDialog.OpenDialogs.LastOrDefault();
        }

        /// <summary>
        /// The texts of the message boxes on screen, one a line; empty when there are none.
        /// </summary>
        public string GetUnexpectedDisplayedMessages()
        {
            List<string> messages = PlasticDialog.OpenDialogs
                .OfType<Controls.MessageBox>()
                .Select(messageBox => messageBox.Text)
                .ToList();

            return string.Join("\n", messages);
        }
    }
}
