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
