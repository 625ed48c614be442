// Stand-in for the GUI library's branch explorer loaders: changeset comments and user names
// fetched on the thread pool the first time a shape asks, with an event when a batch arrives.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;

namespace PlasticGui.WorkspaceWindow.BranchExplorer
{
    public class AsyncChangesetCommentResolver
    {
        public event Action ChangesetCommentsResolved;

        public AsyncChangesetCommentResolver(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        public void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
            Clean();
        }

        public void Clean()
        {
            lock (mLock)
            {
                mComments.Clear();
                mRequested.Clear();
            }
        }

        // null until the comment has been fetched; asking starts the fetch.
        public string GetComment(long changesetId)
        {
            lock (mLock)
            {
                string result;
                if (mComments.TryGetValue(changesetId, out result))
                    return result;

                if (!mRequested.Add(changesetId))
                    return null;
            }

            RepositorySpec repSpec = mRepSpec;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    ChangesetInfo changeset = Plastic.API.GetChangesetInfoFromId(repSpec, changesetId);

                    lock (mLock)
                        mComments[changesetId] = changeset == null ? string.Empty : changeset.Comment ?? string.Empty;
                },
                delegate
                {
                    if (waiter.Exception == null && ChangesetCommentsResolved != null)
                        ChangesetCommentsResolved();
                });

            return null;
        }

        RepositorySpec mRepSpec;

        readonly object mLock = new object();
        readonly Dictionary<long, string> mComments = new Dictionary<long, string>();
        readonly HashSet<long> mRequested = new HashSet<long>();
    }

    public class AsyncUserNameResolver
    {
        public event Action UserNamesResolved;

        public AsyncUserNameResolver(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        public void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
            Clean();
        }

        public void Clean()
        {
            lock (mLock)
            {
                mNames.Clear();
                mRequested.Clear();
            }
        }

        // null until the name has been resolved; asking starts the lookup.
        public string GetUserName(SEID seid)
        {
            if (seid == null || string.IsNullOrEmpty(seid.Data))
                return null;

            lock (mLock)
            {
                string result;
                if (mNames.TryGetValue(seid.Data, out result))
                    return result;

                if (!mRequested.Add(seid.Data))
                    return null;
            }

            RepositorySpec repSpec = mRepSpec;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate
                {
                    List<ResolvedUser> users = Plastic.API.GetUserNames(repSpec.Server, new List<SEID> { seid });
                    ResolvedUser user = users.FirstOrDefault();

                    lock (mLock)
                        mNames[seid.Data] = user == null ? seid.Data : user.Name;
                },
                delegate
                {
                    if (waiter.Exception == null && UserNamesResolved != null)
                        UserNamesResolved();
                });

            return null;
        }

        RepositorySpec mRepSpec;

        readonly object mLock = new object();
        readonly Dictionary<string, string> mNames = new Dictionary<string, string>();
        readonly HashSet<string> mRequested = new HashSet<string>();
    }
}
