using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(PlasticAvalonia.Tests.TestApp))]

namespace PlasticAvalonia.Tests
{
    public class TestApp : Application
    {
        public static AppBuilder BuildAvaloniaApp()
        {
            return AppBuilder.Configure<TestApp>()
                .UseHeadless(new AvaloniaHeadlessPlatformOptions());
        }
    }
}
