using Avalonia;
using Avalonia.Headless;
using Avalonia.Themes.Fluent;

[assembly: AvaloniaTestApplication(typeof(PlasticAvalonia.Tests.TestApp))]

namespace PlasticAvalonia.Tests
{
    public class TestApp : Application
    {
        public override void Initialize()
        {
            // Templated like the program's windows, so popups and flyouts have their layer.
            Styles.Add(new FluentTheme());
            // The tree grids' template, as the program's theme gives them.
            Styles.Add(new Avalonia.Markup.Xaml.Styling.StyleInclude(
                new System.Uri("avares://Avalonia.Controls.TreeDataGrid/"))
            {
                Source = new System.Uri("avares://Avalonia.Controls.TreeDataGrid/Themes/Fluent.axaml")
            });
            // The text editors' template, as the program's theme gives them.
            Styles.Add(new Avalonia.Markup.Xaml.Styling.StyleInclude(new System.Uri("avares://AvaloniaEdit/"))
            {
                Source = new System.Uri("avares://AvaloniaEdit/Themes/Fluent/AvaloniaEdit.xaml")
            });
        }

        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<TestApp>()
                .UseHeadless(new AvaloniaHeadlessPlatformOptions());
        }
    }
}
