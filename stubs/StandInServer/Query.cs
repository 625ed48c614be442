// Stand-in server: evaluates the client's find queries over a repository's stored objects:
// find <object> [where <conditions>] [on repository '<spec>'] [order by <field> [asc|desc]] [limit n]
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.Client.Common;

namespace StandInServer
{
    public class Query
    {
        public string ObjectType { get; private set; }
        public string Repository { get; private set; }

        public static Query Parse(string text)
        {
            Match match = mQueryRegex.Match(text.Trim());

            if (!match.Success)
                throw new CmClientException("Wrong query: {0}", text);

            Query result = new Query();
            result.ObjectType = NormalizeObjectType(match.Groups["object"].Value);
            result.Repository = match.Groups["rep"].Success ? match.Groups["rep"].Value : null;
            result.mOrderBy = match.Groups["order"].Success ? match.Groups["order"].Value.ToLowerInvariant() : null;
            result.mbDescending = match.Groups["dir"].Success
                && match.Groups["dir"].Value.Equals("desc", StringComparison.OrdinalIgnoreCase);
            result.mLimit = match.Groups["limit"].Success ? int.Parse(match.Groups["limit"].Value) : -1;

            if (match.Groups["where"].Success)
            {
                result.mTokens = Tokenize(match.Groups["where"].Value);
            }

            return result;
        }

        public IList Run(RepositoryData data, string currentUser)
        {
            IEnumerable<RepObjectInfo> objects = GetObjects(data);

            // Hidden branches answer only the queries that ask about them.
            if (ObjectType == "branch" && (mTokens == null ||
                !mTokens.Any(t => t.Equals("hidden", StringComparison.OrdinalIgnoreCase))))
                objects = objects.Where(o => !((BranchInfo)o).IsHidden);

            if (mTokens != null)
            {
                objects = objects.Where(o =>
                {
                    int pos = 0;
                    bool result = ParseOr(data, o, currentUser, ref pos);

                    if (pos != mTokens.Count)
                        throw new CmClientException("Wrong query condition near '{0}'", mTokens[pos]);

                    return result;
                }).ToList();
            }

            if (mOrderBy != null)
            {
                Func<RepObjectInfo, object> key = o => GetField(data, o, mOrderBy);
                objects = mbDescending
                    ? objects.OrderByDescending(key, Comparer<object>.Create(CompareValues))
                    : objects.OrderBy(key, Comparer<object>.Create(CompareValues));
            }

            if (mLimit >= 0)
                objects = objects.Take(mLimit);

            return new ArrayList(objects.ToList());
        }

        IEnumerable<RepObjectInfo> GetObjects(RepositoryData data)
        {
            switch (ObjectType)
            {
                case "branch":
                    return data.Branches;
                case "changeset":
                    return data.Changesets;
                case "label":
                    return data.Labels;
                case "attributetype":
                    return data.AttributeTypes;
                case "shelve":
                    return data.Shelves;
                case "review":
                    return data.Reviews;
                default:
                    throw new CmClientException("Unknown object type in query: {0}", ObjectType);
            }
        }

        bool ParseOr(RepositoryData data, RepObjectInfo obj, string user, ref int pos)
        {
            bool result = ParseAnd(data, obj, user, ref pos);

            while (pos < mTokens.Count && mTokens[pos].Equals("or", StringComparison.OrdinalIgnoreCase))
            {
                pos++;
                result = ParseAnd(data, obj, user, ref pos) | result;
            }

            return result;
        }

        bool ParseAnd(RepositoryData data, RepObjectInfo obj, string user, ref int pos)
        {
            bool result = ParseCondition(data, obj, user, ref pos);

            while (pos < mTokens.Count && mTokens[pos].Equals("and", StringComparison.OrdinalIgnoreCase))
            {
                pos++;
                result = ParseCondition(data, obj, user, ref pos) & result;
            }

            return result;
        }

        bool ParseCondition(RepositoryData data, RepObjectInfo obj, string user, ref int pos)
        {
            if (mTokens[pos].Equals("not", StringComparison.OrdinalIgnoreCase))
            {
                pos++;
                return !ParseCondition(data, obj, user, ref pos);
            }

            if (mTokens[pos] == "(")
            {
                pos++;
                bool inner = ParseOr(data, obj, user, ref pos);
                pos++; // ")"
                return inner;
            }

            if (pos + 2 >= mTokens.Count)
                throw new CmClientException("Wrong query condition near '{0}'", mTokens[pos]);

            string field = mTokens[pos++].ToLowerInvariant();
            string op = mTokens[pos++].ToLowerInvariant();
            string value = Unquote(mTokens[pos++]);

            if (value.Equals("me", StringComparison.OrdinalIgnoreCase) && IsUserField(field))
                value = user;

            if (field == "branch")
                value = StandInServer.Repository.NormalizeBranchName(value);

            object actual = GetField(data, obj, field);

            if (op == "like")
                return Regex.IsMatch(Convert.ToString(actual, CultureInfo.InvariantCulture) ?? string.Empty,
                    "^" + Regex.Escape(value).Replace("%", ".*").Replace("_", ".") + "$",
                    RegexOptions.IgnoreCase);

            int comparison = CompareValues(actual, ConvertLike(actual, value));

            switch (op)
            {
                case "=": return comparison == 0;
                case "!=":
                case "<>": return comparison != 0;
                case "<": return comparison < 0;
                case ">": return comparison > 0;
                case "<=": return comparison <= 0;
                case ">=": return comparison >= 0;
                default:
                    throw new CmClientException("Unknown query operator: {0}", op);
            }
        }

        static object GetField(RepositoryData data, RepObjectInfo obj, string field)
        {
            switch (field)
            {
                case "id": return obj.Id;
                case "guid": return obj.GUID.ToString();
                case "comment": return obj.Comment;
                case "owner": return obj.Owner == null ? null : obj.Owner.Data;
                case "date": return obj.UtcTimeStamp.ToLocalTime();
            }

            BranchInfo branch = obj as BranchInfo;

            if (branch != null)
            {
                switch (field)
                {
                    case "name": return branch.Name;
                    case "parent":
                        BranchInfo parent = data.Branches.FirstOrDefault(b => b.Id == branch.ParentId);
                        return parent == null ? null : parent.Name;
                    case "changeset": return branch.Changeset;
                    case "hidden": return branch.IsHidden;
                }
            }

            ChangesetInfo changeset = obj as ChangesetInfo;

            if (changeset != null)
            {
                switch (field)
                {
                    case "changesetid": return changeset.ChangesetId;
                    case "branch": return changeset.BranchName;
                    case "parent": return changeset.ParentId;
                }
            }

            MarkerInfo label = obj as MarkerInfo;

            if (label != null)
            {
                switch (field)
                {
                    case "name": return label.Name;
                    case "changeset": return label.Changeset;
                    case "branch":
                        ChangesetInfo labelled = data.Changesets.FirstOrDefault(c => c.ChangesetId == label.Changeset);
                        return labelled == null ? null : labelled.BranchName;
                }
            }

            AttributeInfo attribute = obj as AttributeInfo;

            if (attribute != null && field == "name")
                return attribute.Name;

            ReviewInfo review = obj as ReviewInfo;

            if (review != null)
            {
                switch (field)
                {
                    case "title": return review.Title;
                    case "status": return review.Status;
                    case "assignee": return review.Assignee == null ? null : review.Assignee.Data;
                    case "targetid": return review.TargetId;
                    case "targettype": return review.TargetType.ToString().ToLowerInvariant();
                    case "modifieddate": return review.LocalModifiedTimeStamp;
                }
            }

            throw new CmClientException("Unknown field '{0}' in query.", field);
        }

        static bool IsUserField(string field)
        {
            return field == "owner" || field == "assignee";
        }

        static object ConvertLike(object actual, string value)
        {
            if (actual is long)
                return long.Parse(value, CultureInfo.InvariantCulture);

            if (actual is int)
                return int.Parse(value, CultureInfo.InvariantCulture);

            if (actual is bool)
                return bool.Parse(value);

            if (actual is DateTime)
                return DateTime.Parse(value, CultureInfo.InvariantCulture);

            return value;
        }

        static int CompareValues(object x, object y)
        {
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;

            if (x is string && y is string)
                return string.Compare((string)x, (string)y, StringComparison.OrdinalIgnoreCase);

            return Comparer.DefaultInvariant.Compare(x, y);
        }

        static string Unquote(string token)
        {
            if (token.Length >= 2 && (token[0] == '\'' || token[0] == '"') && token[token.Length - 1] == token[0])
                return token.Substring(1, token.Length - 2);

            return token;
        }

        static List<string> Tokenize(string text)
        {
            List<string> result = new List<string>();

            foreach (Match match in mTokenRegex.Matches(text))
                result.Add(match.Value);

            return result;
        }

        static string NormalizeObjectType(string type)
        {
            type = type.ToLowerInvariant();

            switch (type)
            {
                case "branches": return "branch";
                case "changesets": return "changeset";
                case "labels": return "label";
                case "attributetypes": return "attributetype";
                case "shelves":
                case "shelvesets":
                case "shelveset": return "shelve";
                case "reviews": return "review";
                default: return type;
            }
        }

        List<string> mTokens;
        string mOrderBy;
        bool mbDescending;
        int mLimit;

        static readonly Regex mQueryRegex = new Regex(
            @"^find\s+(?<object>\w+)" +
            @"(\s+where\s+(?<where>.+?))?" +
            @"(\s+on\s+repositor(y|ies)\s+'(?<rep>[^']+)')?" +
            @"(\s+order\s+by\s+(?<order>\w+)(\s+(?<dir>asc|desc))?)?" +
            @"(\s+limit\s+(?<limit>\d+))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        static readonly Regex mTokenRegex = new Regex(
            @"'[^']*'|""[^""]*""|<=|>=|<>|!=|=|<|>|\(|\)|[^\s=<>!()']+");
    }
}
