// Stand-in for ClickOnce (System.Deployment.Application), which Mono does not have. The
// deployment is the folder named by the MOREEXCEL_DEPLOYMENT setting: its file "published"
// holds the published version, its file "installed" the version this user runs (absent: the
// first one, 1.0.0.0). Unset, the add-in is not network deployed.
using System;
using System.IO;

namespace System.Deployment.Application
{
    public class ApplicationDeployment
    {
        private static string Folder => Environment.GetEnvironmentVariable("MOREEXCEL_DEPLOYMENT");

        private ApplicationDeployment()
        {
        }

        public static bool IsNetworkDeployed => !string.IsNullOrEmpty(Folder) && File.Exists(Path.Combine(Folder, "published"));

        public static ApplicationDeployment CurrentDeployment
        {
            get
            {
                if (!IsNetworkDeployed) throw new InvalidOperationException("The application is not network deployed.");
                return new ApplicationDeployment();
            }
        }

        public Version CurrentVersion => Read("installed") ?? new Version(1, 0, 0, 0);

        public UpdateCheckInfo CheckForDetailedUpdate()
        {
            Version published = Read("published");
            return new UpdateCheckInfo { AvailableVersion = published, UpdateAvailable = published > CurrentVersion };
        }

        /// <summary>Takes the published version; it runs from the next start.</summary>
        public bool Update()
        {
            UpdateCheckInfo info = CheckForDetailedUpdate();
            if (info.UpdateAvailable) File.WriteAllText(Path.Combine(Folder, "installed"), info.AvailableVersion.ToString());
            return info.UpdateAvailable;
        }

        private static Version Read(string name)
        {
            string file = Path.Combine(Folder, name);
            return File.Exists(file) ? new Version(File.ReadAllText(file).Trim()) : null;
        }
    }

    public class UpdateCheckInfo
    {
        public bool UpdateAvailable { get; internal set; }
        public Version AvailableVersion { get; internal set; }
    }
}
