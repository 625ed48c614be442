/*
 * Builds the PreviewDescriptor describing how an IPlasticTreeNode is previewed.
 */
using ImagesGui.ItemPreview.Descriptors;

using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Details.Preview
{
    public interface IPreviewDescriptorBuilder
    {
        PreviewDescriptor GetPreviewDescriptor(IPlasticTreeNode node);
    }
}
