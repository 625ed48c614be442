/*
 * Listens for closed side views and accepts splitter registration calls from DynamicViewHandler.
 * Every member body is empty, so none of these calls has any effect.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    internal class DynamicViewSplitterPositions :
        ICloseSideViewListener
    {
        public void OnSideViewClosed(Panel view)
        {
        }
        internal void RegisterSplitView(
            PlasticSplitView parentView,
            string autosaveName)
        {
        }

        internal void UnregisterSplitter(PlasticSplitView parent)
        {
        }
    }
}
