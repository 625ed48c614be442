/*
 * Holds the OS version and backend type set through ITestLogInfo; as a MarshalByRefObject it can
 * be used by reference across application domains.
 */
using System;

using PNUnit.Framework;

namespace PNUnit.Agent
{
  public class TestLogInfo : MarshalByRefObject, ITestLogInfo
  {
    public string OSVersion = string.Empty;
    public string BackendType = string.Empty;

    public void SetOSVersion(string s)
    {
      OSVersion = s;
    }

    public void SetBackendType(string s)
    {
      BackendType = s;
    }
  }
}
