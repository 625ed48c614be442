// Stand-in server: the operations on a repository's objects (branches, changesets, labels,
// attribute types and values, shelves) that the client asks for.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;
using Codice.Client.Common;

namespace StandInServer
{
    public static class Repository
    {
        public static BranchInfo FindBranch(RepositoryData data, string name)
        {
            return data.Branches.FirstOrDefault(b => b.Name == NormalizeBranchName(name));
        }

        public static BranchInfo GetBranch(RepositoryData data, string name)
        {
            BranchInfo result = FindBranch(data, name);

            if (result == null)
                throw new CmClientException("The branch '{0}' does not exist.", name);

            return result;
        }

        public static ChangesetInfo GetChangeset(RepositoryData data, long changesetId)
        {
            ChangesetInfo result = data.Changesets.FirstOrDefault(c => c.ChangesetId == changesetId);

            if (result == null)
                throw new CmClientException("The changeset '{0}' does not exist.", changesetId);

            return result;
        }

        public static BranchInfo CreateBranch(
            RepositorySpec repSpec, string name, long baseChangesetId, string comment)
        {
            return Store.Update(repSpec, data =>
            {
                name = NormalizeBranchName(name);

                if (FindBranch(data, name) != null)
                    throw new CmClientException("The branch '{0}' already exists.", name);

                ChangesetInfo baseChangeset = GetChangeset(data, baseChangesetId);

                int lastSlash = name.LastIndexOf('/');
                BranchInfo parent = lastSlash > 0 ? FindBranch(data, name.Substring(0, lastSlash)) : null;

                BranchInfo branch = new BranchInfo
                {
                    Id = data.NewObjectId(),
                    GUID = Guid.NewGuid(),
                    Name = name,
                    Comment = comment ?? string.Empty,
                    Owner = new SEID(ClientConfiguration.GetUser()),
                    UtcTimeStamp = DateTime.UtcNow,
                    RepId = data.Info.Id,
                    ParentId = parent == null ? -1 : parent.Id,
                    Changeset = baseChangeset.ChangesetId
                };
                data.Branches.Add(branch);
                return branch;
            });
        }

        public static MarkerInfo CreateLabel(
            RepositorySpec repSpec, string name, long changesetId, string comment)
        {
            return Store.Update(repSpec, data =>
            {
                if (data.Labels.Any(l => l.Name == name))
                    throw new CmClientException("The label '{0}' already exists.", name);

                ChangesetInfo changeset = GetChangeset(data, changesetId);

                MarkerExtendedInfo label = new MarkerExtendedInfo
                {
                    BranchId = changeset.BranchId,
                    BranchName = changeset.BranchName,
                    Id = data.NewObjectId(),
                    GUID = Guid.NewGuid(),
                    Name = name,
                    Changeset = changesetId,
                    Comment = comment ?? string.Empty,
                    Owner = new SEID(ClientConfiguration.GetUser()),
                    UtcTimeStamp = DateTime.UtcNow,
                    RepId = data.Info.Id
                };
                data.Labels.Add(label);
                return label;
            });
        }

        public static AttributeInfo CreateAttributeType(
            RepositorySpec repSpec, string name, string comment)
        {
            return Store.Update(repSpec, data =>
            {
                if (data.AttributeTypes.Any(a => a.Name == name))
                    throw new CmClientException("The attribute '{0}' already exists.", name);

                AttributeInfo attribute = new AttributeInfo
                {
                    Id = data.NewObjectId(),
                    GUID = Guid.NewGuid(),
                    Name = name,
                    Comment = comment ?? string.Empty,
                    Owner = new SEID(ClientConfiguration.GetUser()),
                    UtcTimeStamp = DateTime.UtcNow,
                    RepId = data.Info.Id
                };
                data.AttributeTypes.Add(attribute);
                return attribute;
            });
        }

        public static void SetAttribute(
            RepositorySpec repSpec, long attributeId, long objectId, string value)
        {
            Store.Update(repSpec, data =>
            {
                AttributeRealizationInfo existing = data.AttributeValues.FirstOrDefault(
                    v => v.AttributeId == attributeId && v.ObjectId == objectId);

                if (existing == null)
                {
                    existing = new AttributeRealizationInfo
                    {
                        Id = data.NewObjectId(),
                        AttributeId = attributeId,
                        ObjectId = objectId
                    };
                    data.AttributeValues.Add(existing);
                }

                existing.Value = value;
                return existing;
            });
        }

        public static void RemoveAttribute(RepositorySpec repSpec, long realizationId)
        {
            Store.Update(repSpec, data => data.AttributeValues.RemoveAll(v => v.Id == realizationId));
        }

        public static RepObjectInfo FindObject(RepositoryData data, long objectId)
        {
            return AllObjects(data).FirstOrDefault(o => o.Id == objectId);
        }

        public static IEnumerable<RepObjectInfo> AllObjects(RepositoryData data)
        {
            return data.Branches.Cast<RepObjectInfo>()
                .Concat(data.Changesets)
                .Concat(data.Labels)
                .Concat(data.AttributeTypes)
                .Concat(data.Shelves)
                .Concat(data.Reviews);
        }

        public static void UpdateComment(RepositorySpec repSpec, long objectId, string comment)
        {
            Store.Update(repSpec, data =>
            {
                RepObjectInfo obj = FindObject(data, objectId);

                if (obj == null)
                    throw new CmClientException("The object '{0}' does not exist.", objectId);

                obj.Comment = comment;
                return obj;
            });
        }

        // The branch keeps its parent path; its child branches, the changesets, labels and
        // shelves on them, and the workspaces working on them follow the new name.
        public static void RenameBranch(RepositorySpec repSpec, long branchId, string newName)
        {
            string oldName = null;
            string fullName = null;

            Store.Update(repSpec, data =>
            {
                BranchInfo branch = GetBranchById(data, branchId);
                oldName = branch.Name;
                fullName = oldName.Substring(0, oldName.LastIndexOf('/') + 1) + newName.Trim();

                if (FindBranch(data, fullName) != null)
                    throw new CmClientException("The branch '{0}' already exists.", fullName);

                foreach (BranchInfo b in data.Branches)
                    b.Name = RenamePath(b.Name, oldName, fullName);
                foreach (ChangesetInfo c in data.Changesets.Concat(data.Shelves))
                    c.BranchName = RenamePath(c.BranchName, oldName, fullName);
                foreach (MarkerExtendedInfo l in data.Labels)
                    l.BranchName = RenamePath(l.BranchName, oldName, fullName);
                return branch;
            });

            foreach (WorkspaceInfo wkInfo in Workspaces.GetAll())
            {
                if (!WorkspaceMetadata.Exists(wkInfo.ClientPath))
                    continue;

                WorkspaceMetadata metadata = WorkspaceMetadata.Load(wkInfo.ClientPath);

                if (metadata.Server != repSpec.Server || metadata.Repository != repSpec.Name)
                    continue;

                metadata.BranchName = RenamePath(metadata.BranchName, oldName, fullName);
                metadata.Save(wkInfo.ClientPath);
            }
        }

        // Only an empty branch (no changesets of its own, no child branches, no branch or label
        // starting from it) that no workspace works on can go; the main branch stays.
        public static void DeleteBranch(RepositorySpec repSpec, long branchId)
        {
            Store.Update(repSpec, data =>
            {
                BranchInfo branch = GetBranchById(data, branchId);

                if (branch.IsMainBranch() ||
                    data.Changesets.Any(c => c.BranchId == branchId) ||
                    data.Branches.Any(b => b.ParentId == branchId))
                    throw new CmClientException(
                        "The branch '{0}' can't be deleted: it has changesets or child branches.", branch.Name);

                if (Workspaces.GetAll().Any(w => WorkspaceMetadata.Exists(w.ClientPath) &&
                        WorkspaceMetadata.Load(w.ClientPath).BranchName == branch.Name &&
                        WorkspaceMetadata.Load(w.ClientPath).Repository == repSpec.Name))
                    throw new CmClientException(
                        "The branch '{0}' can't be deleted: a workspace is working on it.", branch.Name);

                data.Branches.Remove(branch);
                data.AttributeValues.RemoveAll(v => v.ObjectId == branchId);
                return branch;
            });
        }

        public static void SetBranchHidden(RepositorySpec repSpec, long branchId, bool bHidden)
        {
            Store.Update(repSpec, data =>
            {
                BranchInfo branch = GetBranchById(data, branchId);
                branch.IsHidden = bHidden;
                return branch;
            });
        }

        // The changeset and the ones after it on its branch move to the target branch, which
        // is created from the changeset's parent when it doesn't exist yet, or else must have
        // its head on that parent.
        public static BranchInfo MoveChangesets(
            RepositorySpec repSpec, long changesetId, BranchInfo target)
        {
            return Store.Update(repSpec, data =>
            {
                ChangesetInfo first = GetChangeset(data, changesetId);
                BranchInfo source = GetBranchById(data, first.BranchId);
                BranchInfo destination = FindBranch(data, target.Name);

                if (destination == null)
                {
                    destination = new BranchInfo
                    {
                        Id = data.NewObjectId(),
                        GUID = Guid.NewGuid(),
                        Name = NormalizeBranchName(target.Name),
                        Comment = string.Empty,
                        Owner = new SEID(ClientConfiguration.GetUser()),
                        UtcTimeStamp = DateTime.UtcNow,
                        RepId = data.Info.Id,
                        ParentId = target.ParentId > 0 ? target.ParentId : source.Id,
                        Changeset = first.ParentId
                    };
                    data.Branches.Add(destination);
                }
                else if (destination.Changeset != first.ParentId)
                {
                    throw new CmClientException(
                        "The changesets can't be moved: the head of '{0}' is not cs:{1}.",
                        destination.Name, first.ParentId);
                }

                List<ChangesetInfo> moved = new List<ChangesetInfo>();
                for (ChangesetInfo c = first; c != null;
                    c = data.Changesets.FirstOrDefault(n => n.ParentId == c.ChangesetId && n.BranchId == source.Id))
                    moved.Add(c);

                foreach (ChangesetInfo c in moved)
                {
                    c.BranchId = destination.Id;
                    c.BranchName = destination.Name;
                }
                foreach (MarkerExtendedInfo l in data.Labels.Where(l => moved.Any(c => c.ChangesetId == l.Changeset)))
                {
                    l.BranchId = destination.Id;
                    l.BranchName = destination.Name;
                }

                destination.Changeset = moved[moved.Count - 1].ChangesetId;
                source.Changeset = first.ParentId;
                return destination;
            });
        }

        // Only a branch head with nothing built on it (no child changeset, branch, label or
        // workspace) goes.
        public static void DeleteChangeset(RepositorySpec repSpec, long changesetId)
        {
            Store.Update(repSpec, data =>
            {
                ChangesetInfo changeset = GetChangeset(data, changesetId);

                if (changeset.ParentId < 0 ||
                    data.Changesets.Any(c => c.ParentId == changesetId) ||
                    data.Branches.Any(b => b.Changeset == changesetId && b.Id != changeset.BranchId) ||
                    data.Labels.Any(l => l.Changeset == changesetId))
                    throw new CmClientException(
                        "The changeset {0} can't be deleted: it has children, branches or labels.", changesetId);

                if (Workspaces.GetAll().Any(w => WorkspaceMetadata.Exists(w.ClientPath) &&
                        WorkspaceMetadata.Load(w.ClientPath).ChangesetId == changesetId &&
                        WorkspaceMetadata.Load(w.ClientPath).Repository == repSpec.Name))
                    throw new CmClientException(
                        "The changeset {0} can't be deleted: a workspace is working on it.", changesetId);

                data.Changesets.Remove(changeset);
                data.Trees.Remove(changesetId);
                data.MergeLinks.RemoveAll(
                    m => m.SourceChangesetId == changesetId || m.DestinationChangesetId == changesetId);
                data.AttributeValues.RemoveAll(v => v.ObjectId == changeset.Id);
                GetBranchById(data, changeset.BranchId).Changeset = changeset.ParentId;
                return changeset;
            });
        }

        public static void RenameLabel(RepositorySpec repSpec, long labelId, string newName)
        {
            Store.Update(repSpec, data =>
            {
                if (data.Labels.Any(l => l.Name == newName && l.Id != labelId))
                    throw new CmClientException("The label '{0}' already exists.", newName);

                MarkerInfo label = FindObject(data, labelId) as MarkerInfo;

                if (label == null)
                    throw new CmClientException("The label '{0}' does not exist.", labelId);

                label.Name = newName;
                return label;
            });
        }

        // Removes a label, an attribute type (with its values), a code review (with its comments)
        // or a shelve.
        public static void DeleteObject(RepositorySpec repSpec, long objectId)
        {
            Store.Update(repSpec, data =>
            {
                data.Labels.RemoveAll(l => l.Id == objectId);
                data.Reviews.RemoveAll(r => r.Id == objectId);
                data.ReviewComments.RemoveAll(c => c.ReviewId == objectId);
                data.ReviewSubscriptions.RemoveAll(s => s.ReviewId == objectId);
                data.AttributeValues.RemoveAll(v => v.ObjectId == objectId || v.AttributeId == objectId);
                data.AttributeTypes.RemoveAll(a => a.Id == objectId);

                foreach (ChangesetInfo shelve in data.Shelves.Where(s => s.Id == objectId))
                    data.ShelveTrees.Remove(shelve.ChangesetId);

                return data.Shelves.RemoveAll(s => s.Id == objectId);
            });
        }

        public static void EditAttributeType(
            RepositorySpec repSpec, long attributeId, string newName, string comment)
        {
            Store.Update(repSpec, data =>
            {
                if (data.AttributeTypes.Any(a => a.Name == newName && a.Id != attributeId))
                    throw new CmClientException("The attribute '{0}' already exists.", newName);

                AttributeInfo attribute = data.AttributeTypes.FirstOrDefault(a => a.Id == attributeId);

                if (attribute == null)
                    throw new CmClientException("The attribute '{0}' does not exist.", attributeId);

                attribute.Name = newName;
                attribute.Comment = comment ?? string.Empty;
                return attribute;
            });
        }

        static BranchInfo GetBranchById(RepositoryData data, long branchId)
        {
            BranchInfo result = data.Branches.FirstOrDefault(b => b.Id == branchId);

            if (result == null)
                throw new CmClientException("The branch '{0}' does not exist.", branchId);

            return result;
        }

        static string RenamePath(string name, string oldName, string newName)
        {
            if (name == oldName)
                return newName;

            return name != null && name.StartsWith(oldName + "/", StringComparison.Ordinal) ?
                newName + name.Substring(oldName.Length) : name;
        }

        public static string NormalizeBranchName(string name)
        {
            if (name.StartsWith("br:", StringComparison.Ordinal))
                name = name.Substring(3);

            int at = name.IndexOf('@');

            if (at >= 0)
                name = name.Substring(0, at);

            return name.StartsWith("/", StringComparison.Ordinal) ? name : "/" + name;
        }
    }
}
