// Stand-in for the UI framework's lookup of the window in front: the active one, else the last opened.
using System;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;

namespace AppUiFramework
{
    public static class GetForegroundWindow
    {
        public static Window ForApp(IClassicDesktopStyleApplicationLifetime applicationLifetime)
        {
            if (applicationLifetime == null)
                return null;

            return applicationLifetime.Windows.FirstOrDefault(w => w.IsActive)
                ?? applicationLifetime.Windows.LastOrDefault();
        }

        // The window is looked up on each call, not when the function is built.
        public static Func<Window> BuildFunction(Application application)
        {
            return () => ForApp(application.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime);
        }
    }
}
