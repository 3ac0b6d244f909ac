// Stand-in for ClickOnce's System.Deployment.Application.ApplicationDeployment, which .NET 5 and
// later do not have on any OS. It reports the program as not network-deployed, so the callers take
// their local paths and version.
using System;

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        public static bool IsNetworkDeployed => false;

        public static ApplicationDeployment CurrentDeployment => null;

        public Version CurrentVersion { get; }

        public string DataDirectory { get; }
    }
}
