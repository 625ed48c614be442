/*
 * Reports the tray process as running only when a process named NAME exists and auto-start is also
 * enabled.
 */
using VcsTray.Vfs;

namespace PlasticAvalonia
{
    public class PlasticFsProcess : IPlasticFsProcess
    {
        public bool IsRunning()
        {
            var processByName = System.Diagnostics.Process.GetProcessesByName(NAME);
            if (processByName.Length == 0)
                return false;
            return PlasticFsAutoStart.IsEnabled();
        }

        public const string NAME = "unityvcstray";
    }
}
