using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Codice.Client.Commands.WkTree;
using ImagesGui.ItemPreview.Descriptors;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.WorkspaceWindow.Views.Details.Preview
{
    /// <summary>
    /// Describes a node of the workspace explorer: its file on disk (when it is one) with its
    /// name, path, size and date, and the loaded revision's changeset, branch and owner when the
    /// item is controlled and they are known.
    /// </summary>
    internal class ItemsViewPreviewDescriptorBuilder : IPreviewDescriptorBuilder
    {
        public PreviewDescriptor GetPreviewDescriptor(IPlasticTreeNode node)
        {
            ExpandedTreeNode treeNode = (ExpandedTreeNode)node;
            string fullPath = treeNode.GetFullPath();

            List<KeyValuePair<string, string>> properties = new List<KeyValuePair<string, string>>();
            Add(properties, PlasticLocalization.Name.NameColumn, Path.GetFileName(fullPath));
            Add(properties, PlasticLocalization.Name.ItemColumn, treeNode.RelativePath);

            FileInfo file = new FileInfo(fullPath);
            bool bIsFile = file.Exists;

            if (bIsFile)
                Add(properties, PlasticLocalization.Name.SizeColumn,
                    file.Length.ToString(CultureInfo.CurrentCulture));

            if (bIsFile || Directory.Exists(fullPath))
                Add(properties, PlasticLocalization.Name.ModifiedDateColumn,
                    File.GetLastWriteTime(fullPath).ToString(CultureInfo.CurrentCulture));

            // The loaded revision is known once the explorer has read its branch.
            WorkspaceTreeNode controlled = treeNode.ControlledNode;
            if (controlled != null && controlled.BranchName != null)
            {
                Add(properties, PlasticLocalization.Name.ChangesetColumn,
                    controlled.ChangesetId.ToString(CultureInfo.InvariantCulture));
                Add(properties, PlasticLocalization.Name.BranchColumn, controlled.BranchName);
                Add(properties, PlasticLocalization.Name.OwnerColumn, controlled.Owner);
            }

            return new PreviewDescriptor(bIsFile ? fullPath : null, properties);
        }

        static void Add(
            List<KeyValuePair<string, string>> properties,
            PlasticLocalization.Name name,
            string value)
        {
            properties.Add(new KeyValuePair<string, string>(
                PlasticLocalization.GetString(name), value));
        }
    }
}
