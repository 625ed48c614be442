// Stand-in for the UI framework's encryption password prompt, shown over the window in front;
// the in-process stand-in server stores nothing encrypted.
using System;

using Avalonia.Controls;

using Codice.Client.Common.Encryption;

namespace AppUiFramework
{
    public class MissingEncryptionPasswordPromptHandler : IEncryptionPasswordProvider
    {
        public MissingEncryptionPasswordPromptHandler(Func<Window> getParentWindow)
        {
            mGetParentWindow = getParentWindow;
        }

        readonly Func<Window> mGetParentWindow;
    }
}
