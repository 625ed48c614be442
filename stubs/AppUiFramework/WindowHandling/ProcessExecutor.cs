// Stand-in for the UI framework's process starter: a bare program name is looked for beside this
// program first, then on the PATH.
using System;
using System.Diagnostics;
using System.IO;

namespace AppUiFramework.WindowHandling
{
    public static class ProcessExecutor
    {
        public static void Execute(string program, string arguments, bool inheritConsole, bool waitForExit)
        {
            string besideThisProgram = Path.Combine(AppContext.BaseDirectory, program);

            ProcessStartInfo startInfo = new ProcessStartInfo(
                !Path.IsPathRooted(program) && File.Exists(besideThisProgram) ? besideThisProgram : program,
                arguments);
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = !inheritConsole;

            using (Process process = Process.Start(startInfo))
            {
                if (waitForExit)
                    process.WaitForExit();
            }
        }
    }
}
