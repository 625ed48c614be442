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

        /// <summary>
        /// Gives the application the Fluent control themes, the text editor's and the tree grid's, once.
        /// </summary>
        public static void Initialize(bool? useDarkTheme, TraceTimer.Span timer)
        {
            Application app = Application.Current;
            if (app != null && !System.Linq.Enumerable.Any(
                    System.Linq.Enumerable.OfType<Avalonia.Themes.Fluent.FluentTheme>(app.Styles)))
            {
                app.Styles.Add(new Avalonia.Themes.Fluent.FluentTheme());
                app.Styles.Add(new Avalonia.Markup.Xaml.Styling.StyleInclude(
                    new System.Uri("avares://AvaloniaEdit/"))
                {
                    Source = new System.Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml")
                });
                app.Styles.Add(new Avalonia.Markup.Xaml.Styling.StyleInclude(
                    new System.Uri("avares://Avalonia.Controls.TreeDataGrid/"))
                {
                    Source = new System.Uri("avares://Avalonia.Controls.TreeDataGrid/Themes/Fluent.axaml")
                });
            }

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
