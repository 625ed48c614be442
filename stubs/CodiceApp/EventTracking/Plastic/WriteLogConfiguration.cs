// Stand-in for the app library's default log setup: a log4net config writing
// logs/<application>.log.txt beside the config file.
using System.IO;

namespace CodiceApp.EventTracking.Plastic
{
    public static class WriteLogConfiguration
    {
        public static void To(string configFilePath, string applicationName, string assemblyName)
        {
            string logFile = Path.Combine(
                Path.GetDirectoryName(configFilePath), "logs", applicationName + ".log.txt");

            Directory.CreateDirectory(Path.GetDirectoryName(configFilePath));
            File.WriteAllText(configFilePath, string.Format(CONFIG, logFile, assemblyName));
        }

        const string CONFIG =
@"<log4net>
  <!-- {1} -->
  <appender name=""RollingFile"" type=""log4net.Appender.RollingFileAppender"">
    <file value=""{0}"" />
    <appendToFile value=""true"" />
    <rollingStyle value=""Size"" />
    <maxSizeRollBackups value=""5"" />
    <maximumFileSize value=""10MB"" />
    <layout type=""log4net.Layout.PatternLayout"">
      <conversionPattern value=""%date %-5level %logger - %message%newline"" />
    </layout>
  </appender>
  <root>
    <level value=""INFO"" />
    <appender-ref ref=""RollingFile"" />
  </root>
</log4net>
";
    }
}
