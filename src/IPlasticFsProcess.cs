/*
 * Single query that reports whether a process is currently running.
 */
namespace PlasticAvalonia
{
    public interface IPlasticFsProcess
    {
        bool IsRunning();
    }
}
