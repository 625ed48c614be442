using System;

using Avalonia.Threading;

using Codice.Client.BaseCommands.BranchExplorer;

namespace PlasticAvalonia.WorkspaceWindow.Views.BranchExplorer
{
    /// <summary>
    /// Hands the focused object on to its observer once the focus has stayed put for a moment, so
    /// moving quickly through the diagram does not load the details of every object passed.
    /// </summary>
    internal class BranchExplorerFocusListener : IBranchExplorerFocusListener
    {
        internal BranchExplorerFocusListener()
        {
            mTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(DELAY_MS) };
            mTimer.Tick += Timer_Tick;
        }

        internal void AddFocusedObjectObserver(IFocusedObjectObserver observer)
        {
            mObserver = observer;
        }

        internal void RemoveFocusedObjectObserver()
        {
            mTimer.Stop();
            mObserver = null;
        }

        void IBranchExplorerFocusListener.OnFocusChanged(ObjectDrawInfo objectDrawInfo)
        {
            mFocusedObject = objectDrawInfo;

            mTimer.Stop();
            mTimer.Start();
        }

        void Timer_Tick(object sender, EventArgs e)
        {
            mTimer.Stop();

            if (mObserver != null)
                mObserver.DelayedFocusedObjectChanged(mFocusedObject);
        }

        const int DELAY_MS = 200;

        ObjectDrawInfo mFocusedObject;
        IFocusedObjectObserver mObserver;

        readonly DispatcherTimer mTimer;
    }
}
