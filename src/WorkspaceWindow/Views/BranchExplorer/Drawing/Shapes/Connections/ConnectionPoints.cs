/*
 * Holds the source and destination positions of a connection as two mutable points.
 */
using Avalonia;
using Avalonia.Media;

using AppUiFramework;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands.BranchExplorer.Layout;
using Codice.Utils;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Drawing.Shapes.Connections
{
    internal class ConnectionPoints
    {
        internal Point Source;
        internal Point Destination;
    }
}
