/*
 * Upgrades the application by comparing versions, downloading the registration installer into the
 * temp folder, and writing and launching a batch script. The script takes a process ID as its
 * first argument and kills that process. It then runs the uninstaller and the installer silently,
 * relaunches the launcher with the saved arguments plus "&restarted", and deletes the installer.
 * createCPHUpgradeScript must succeed before StartUpgrade because it sets the script path.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace CPHWindowsRC
{
    public class UpdateCPH
    {
        const string rccphRegistration = "RCCPHRegistration.exe";
        string downloadPath = Path.GetTempPath();
        const string upgradeScript = "RCCPHUpgrade.bat";
        /// <summary>
        /// Placeholders are {0} for the installer path, {1} for the entry assembly folder and {2}
        /// for the relaunch arguments, while %1 is left for the process ID that StartUpgrade
        /// passes.
        /// </summary>
        const string rccphUpgradeScriptFormat = "taskkill /F /PID %1\r\n\"{1}\\CPHUnInstall.exe\" /S\r\n\"{0}\" /S\r\n\"{1}\\Remote Application Launcher.exe\" \"{2}&restarted\"\r\ndel \"{0}\"\r\necho Done\r\n";
        string upgradeScriptPath;

        public bool IsUpdateRequired(string versionFromNcentral, string currentVersion)
        {
            bool isUpdateRequired = false;

            // Versions are compared component by component, so "2.1" against "2.0.5" is newer and
            // returns true. Equal or older versions give false, and a malformed string throws here
            // uncaught.
            Version nCentralVersion = new Version(versionFromNcentral);
            if (nCentralVersion.CompareTo(new Version(currentVersion)) > 0)
            {
                isUpdateRequired = true;
            }

            return isUpdateRequired;
        }

        public bool downloadCPHInstaller(string ncentralIP)
        {
            return new HTTPGetRequests("https", ncentralIP, -1, "", null).rccphRegistrationDownload(rccphRegistration, this.downloadPath);
        }

        public bool createCPHUpgradeScript(string args)
        {
            bool success = false;

            try
            {
                string insLocation = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                string rcphRegPath = Path.Combine(downloadPath, rccphRegistration);
                // Quotes are removed so the quoted relaunch argument stays intact, and % is
                // doubled so the batch file outputs it literally instead of expanding it. Null
                // args format as empty text.
                string safeArgs = args == null ? null : args.Replace("\"", "").Replace("%", "%%");
                string scriptContent = String.Format(rccphUpgradeScriptFormat, rcphRegPath, insLocation, safeArgs);
                upgradeScriptPath = Path.Combine(downloadPath, upgradeScript);

                if (File.Exists(upgradeScriptPath))
                {
                    File.Delete(upgradeScriptPath);
                }

                using (StreamWriter scriptWriter = File.CreateText(upgradeScriptPath))
                    scriptWriter.Write(scriptContent);

                // Success requires the written file's byte size to match the script's character
                // count, and any exception also yields false.
                if (File.Exists(upgradeScriptPath) && new FileInfo(upgradeScriptPath).Length == scriptContent.Length)
                {
                    success = true;
                }
            }
            catch
            {
            }

            return success;
        }

        public bool StartUpgrade(int pid, bool visible)
        {
            bool started = true;
            try
            {
                Process cphUpgradeProc = new Process();
                cphUpgradeProc.StartInfo.FileName = upgradeScriptPath;
                // This becomes %1 in the script, the process that taskkill ends.
                cphUpgradeProc.StartInfo.Arguments = pid.ToString();
                if(!visible)
                {
                    cphUpgradeProc.StartInfo.UseShellExecute = false;
                    cphUpgradeProc.StartInfo.CreateNoWindow = true;
                }
                cphUpgradeProc.Start();
            }
            catch
            {
                started = false;
            }
            return started;
        }
    }
}
