namespace PNUnit.Framework
{
  /// <summary>
  /// What a running test tells the agent about the machine it ran on, for the test log.
  /// </summary>
  public interface ITestLogInfo
  {
    void SetOSVersion(string s);
    void SetBackendType(string s);
  }
}
