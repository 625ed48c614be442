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
        }

        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<TestApp>()
                .UseHeadless(new AvaloniaHeadlessPlatformOptions());
        }
    }
}
