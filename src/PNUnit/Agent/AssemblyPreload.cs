/*
 * Decides whether a test assembly may be preloaded; only an exact, case-sensitive match with
 * PRELOADED_ASSEMBLY qualifies.
 */
namespace PNUnit.Agent
{
  public static class AssemblyPreload
  {
    public const string PRELOADED_ASSEMBLY = "cmtest.dll";
    public const string PRELOADED_PROCESS_FILE_PREFIX = "pnunit_";

    public static bool CanUsePreload(string assembly)
    {
      if (assembly == PRELOADED_ASSEMBLY)
      {
        return true;
      }
      return false;
    }
  }
}
