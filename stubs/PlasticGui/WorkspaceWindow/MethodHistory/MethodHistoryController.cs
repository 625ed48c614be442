// Stands in for the GUI library's history of one method: the revisions of its file, newest
// first, loaded in batches off the UI thread, each telling whether it holds the method's
// declaration line and the text of the method from there to the next blank line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using StandInServer;

namespace PlasticGui.WorkspaceWindow.MethodHistory
{
    public class MethodHistoryRevision
    {
        public RevisionInfo Revision { get; set; }
        public string StatusString { get; set; }
        public bool ContainsMethod { get; set; }
        public string MethodText { get; set; }
    }

    public static class GetMethodStatus
    {
        public static string GetStatusString(MethodHistoryRevision revision, MethodHistoryRevision parent)
        {
            if (!revision.ContainsMethod)
                return PlasticLocalization.GetString(PlasticLocalization.Name.MethodNotFound);

            if (parent == null || !parent.ContainsMethod)
                return PlasticLocalization.GetString(PlasticLocalization.Name.MethodAdded);

            return PlasticLocalization.GetString(parent.MethodText == revision.MethodText ?
                PlasticLocalization.Name.MethodUnchanged : PlasticLocalization.Name.MethodChanged);
        }
    }

    public class MethodHistoryController : IDisposable
    {
        public class ViewInfo
        {
            public WorkspaceInfo WkInfo { get; private set; }
            public string Name { get; private set; }
            public string Path { get; private set; }
            public RepositorySpec RepSpec { get; private set; }
            public string RevisionSpec { get; private set; }
            public int LineNumber { get; private set; }
            public int ColumnNumber { get; private set; }
            public bool IsCheckedOut { get; private set; }

            public ViewInfo(
                WorkspaceInfo wkInfo, string name, string path, RepositorySpec repSpec,
                string revisionSpec, int lineNumber, int columnNumber, bool bIsCheckedOut)
            {
                WkInfo = wkInfo;
                Name = name;
                Path = path;
                RepSpec = repSpec;
                RevisionSpec = revisionSpec;
                LineNumber = lineNumber;
                ColumnNumber = columnNumber;
                IsCheckedOut = bIsCheckedOut;
            }
        }

        public string DeclarationName { get; private set; }
        public int TotalRevs { get { return mChangesets.Count; } }
        public Exception Exception { get; private set; }

        public void Initialize(ViewInfo viewInfo)
        {
            mViewInfo = viewInfo;

            string[] lines = File.Exists(viewInfo.Path) ? File.ReadAllLines(viewInfo.Path) : new string[0];
            int index = viewInfo.LineNumber - 1;
            DeclarationName = index >= 0 && index < lines.Length ? lines[index].Trim() : viewInfo.Name;
        }

        public void Refresh()
        {
            lock (mLock)
            {
                mAll.Clear();
                mPrepared.Clear();
                mChangesets = null;
            }

            PrepareRevisions();
        }

        public void PrepareRevisions()
        {
            mbCompleted = false;
            int loaded = mAll.Count;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    RepositoryData data = Store.Load(mViewInfo.RepSpec);
                    string path = GetItemPath(data);

                    if (mChangesets == null)
                        mChangesets = data.Changesets
                            .Where(c => data.Trees.ContainsKey(c.ChangesetId) &&
                                data.Trees[c.ChangesetId].ContainsKey(path))
                            .OrderByDescending(c => c.ChangesetId).ToList();

                    foreach (ChangesetInfo changeset in mChangesets.Skip(loaded).Take(BATCH_SIZE))
                    {
                        MethodHistoryRevision revision = Build(data, changeset, path);

                        lock (mLock)
                        {
                            mAll.Add(revision);
                            mPrepared.Add(revision);
                        }
                    }
                },
                delegate
                {
                    Exception = waiter.Exception;
                    mbCompleted = true;
                });
        }

        // null when nothing new is ready
        public List<MethodHistoryRevision> GetPreparedRevisions()
        {
            lock (mLock)
            {
                if (mPrepared.Count == 0)
                    return null;

                List<MethodHistoryRevision> result = new List<MethodHistoryRevision>(mPrepared);
                mPrepared.Clear();
                return result;
            }
        }

        // the older revision listed after it, null for the oldest
        public MethodHistoryRevision GetParent(MethodHistoryRevision revision)
        {
            lock (mLock)
            {
                int index = mAll.IndexOf(revision);
                return index >= 0 && index + 1 < mAll.Count ? mAll[index + 1] : null;
            }
        }

        public bool HasCompleted()
        {
            return mbCompleted;
        }

        public bool HasFinished()
        {
            return mChangesets != null && mAll.Count >= mChangesets.Count;
        }

        public void Dispose()
        {
            lock (mLock)
                mPrepared.Clear();
        }

        string GetItemPath(RepositoryData data)
        {
            if (mViewInfo.WkInfo != null)
                return Workspaces.ToWorkspacePath(mViewInfo.WkInfo.ClientPath, mViewInfo.Path);

            string spec = mViewInfo.RevisionSpec;
            long revisionId = long.Parse(spec.Substring(spec.IndexOf(':') + 1, spec.IndexOf('@') - spec.IndexOf(':') - 1));
            return Revisions.GetPath(data, revisionId);
        }

        MethodHistoryRevision Build(RepositoryData data, ChangesetInfo changeset, string path)
        {
            RevisionInfo revision = Revisions.Get(data, changeset.ChangesetId, path);
            string[] lines = Encoding.UTF8.GetString(Store.GetBlob(mViewInfo.RepSpec, revision.Hash))
                .Replace("\r\n", "\n").Split('\n');

            int start = Array.FindIndex(lines, l => l.Trim() == DeclarationName);

            MethodHistoryRevision result = new MethodHistoryRevision { Revision = revision };

            if (start < 0)
                return result;

            int end = Array.FindIndex(lines, start + 1, l => l.Trim().Length == 0);
            result.ContainsMethod = true;
            result.MethodText = string.Join("\n", lines.Skip(start).Take((end < 0 ? lines.Length : end) - start));
            return result;
        }

        ViewInfo mViewInfo;
        List<ChangesetInfo> mChangesets;
        volatile bool mbCompleted;

        readonly object mLock = new object();
        readonly List<MethodHistoryRevision> mAll = new List<MethodHistoryRevision>();
        readonly List<MethodHistoryRevision> mPrepared = new List<MethodHistoryRevision>();

        const int BATCH_SIZE = 20;
    }
}
