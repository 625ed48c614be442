using System;

namespace PNUnit.Framework
{
  /// <summary>
  /// One test for the agent to run: its name, the assembly and the full name of the test
  /// method, the parameters handed to the test, and the file the results go to.
  /// </summary>
  [Serializable]
  public class PNUnitTestInfo
  {
    public string TestName;
    public string AssemblyName;
    public string TestToRun;
    public string[] TestParams;
    public string OutputFile;

    /// <summary>
    /// The last four are further options of the run, which the debug runs leave empty and nothing
    /// here reads.
    /// </summary>
    public PNUnitTestInfo(
      string testName, string assemblyName, string testToRun, string[] testParams,
      string option1, string option2, string[] options, string option3)
    {
      TestName = testName;
      AssemblyName = assemblyName;
      TestToRun = testToRun;
      TestParams = testParams;
    }
  }
}
