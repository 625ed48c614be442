// Stand-in for the trial sign-up web service client: offline here, so no session ever appears
// and no trial licence can be had.
using System;

using Codice.Client.Common;

namespace WindowsGui.View.License
{
    public class TrialLicenseClient : IDisposable
    {
        public bool IsExistingSession(string sessionId)
        {
            return false;
        }

        public byte[] GetTrialLicense(string sessionId, string edition)
        {
            throw new CmClientException("The trial license service can't be reached.");
        }

        public void Dispose()
        {
        }
    }
}
