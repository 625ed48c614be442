/*
 * Lets tests ask a DialogHandler for unexpected displayed messages, retrying when the call throws.
 */
using System;

using AppUiFramework;

using GuiTest.Interfaces.Plastic;

namespace PlasticAvalonia
{
    public class TesteableWindowHandler : ITesteableWindowHandler
    {
        public TesteableWindowHandler()
        {
            mDialogHandler = new DialogHandler();
        }

        public string GetUnexpectedDisplayedMessages()
        {
            return GetUnexpectedDisplayedMessagesWithRetries(RETRIES_TO_GET_UNEXPECTED_MESSAGES);
        }

        public ITesteableSwitcherWindow GetTesteableSwitcher()
        {
            return null;
        }

        internal static void LaunchTest(string testInfoFile, string pathToAssemblies)
        {
            return;
        }

        /// <summary>
        /// Any exception from the handler is swallowed and the call retried after 300 ms. With
        /// maxRetries at 5, that is five attempts and about 1.5 seconds of sleeping before the
        /// final exception. The first call that does not throw returns at once. If maxRetries is
        /// zero or less, the loop never runs and the method throws immediately.
        /// </summary>
        string GetUnexpectedDisplayedMessagesWithRetries(int maxRetries)
        {
            int retry = 0;
            while (retry < maxRetries)
            {
                retry++;

                try
                {
                    return mDialogHandler.GetUnexpectedDisplayedMessages();
                }
                catch { }

                System.Threading.Thread.Sleep(300);
            }

            throw new Exception("Could not check for unexpected displayed messages!");
        }

        class GuiFinalizer
        {
            /// <summary>
            /// Ends the whole process with the given exit code through Environment.Exit.
            /// </summary>
            public void Finalize(int exitCode)
            {
                Environment.Exit(exitCode);
            }
        }

        readonly DialogHandler mDialogHandler;
        const int RETRIES_TO_GET_UNEXPECTED_MESSAGES = 5;
    }
}
