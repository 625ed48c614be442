// Stand-in for the UI framework's credentials prompt, shown over the window in front; the
// in-process stand-in server never refuses credentials.
using System;

using Avalonia.Controls;

using Codice.Client.Common.Connection;

namespace AppUiFramework
{
    public class CredentialsUIImpl : IAskCredentialsUi
    {
        public CredentialsUIImpl(Func<Window> getParentWindow)
        {
            mGetParentWindow = getParentWindow;
        }

        readonly Func<Window> mGetParentWindow;
    }
}
