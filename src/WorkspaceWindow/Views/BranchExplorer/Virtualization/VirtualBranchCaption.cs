using Avalonia.Controls;
using Avalonia.Media;
using Avalonia;

using PlasticGui.WorkspaceWindow.BranchExplorer;

using Codice.Client.BaseCommands.BranchExplorer;
using Codice.Client.BaseCommands;
using Codice.CM.Common;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer.Virtualization
{
}
