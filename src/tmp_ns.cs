namespace PlasticGui.ExtensionMethods { }
namespace ImagesAvalonia.ExtensionMethods { }
namespace PlasticGui.WorkspaceWindow.Items.SaveTree { }
namespace PlasticAvalonia.WorkspaceWindow.Views.Branch { }
namespace AppUiFramework.Dialogs { }
namespace Codice.Client.Common.Services { }
