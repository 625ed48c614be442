// Stands in for the UI framework's light/dark theme switch and its change listeners.
using System.Collections.Generic;

using Avalonia;
using Avalonia.Styling;

namespace AppUiFramework.Theme
{
    public static class AppTheme
    {
        public enum Name
        {
            LightTheme,
            DarkTheme
        }

        public interface IChangeListener
        {
            void OnAppThemeChanged(Name theme);
        }

        public static Name CurrentTheme { get { return mCurrentTheme; } }

        public static void Initialize(bool? useDarkTheme, TraceTimer.Span timer)
        {
            SwitchTheme(useDarkTheme == true ? Name.DarkTheme : Name.LightTheme);
        }

        public static void SwitchTheme(Name theme)
        {
            mCurrentTheme = theme;

            if (Application.Current != null)
            {
                Application.Current.RequestedThemeVariant = theme == Name.DarkTheme ?
                    ThemeVariant.Dark : ThemeVariant.Light;
            }

            foreach (IChangeListener listener in new List<IChangeListener>(mListeners))
                listener.OnAppThemeChanged(theme);
        }

        public static void AddChangeListener(IChangeListener listener)
        {
            if (!mListeners.Contains(listener))
                mListeners.Add(listener);
        }

        public static void RemoveChangeListener(IChangeListener listener)
        {
            mListeners.Remove(listener);
        }

        static Name mCurrentTheme = Name.LightTheme;
        static readonly List<IChangeListener> mListeners = new List<IChangeListener>();
    }
}
