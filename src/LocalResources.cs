/*
 * Reads the product version string from the target executable's version resource and logs the path
 * before and the version after the read.
 */
using System;
using System.Diagnostics;

namespace Updater
{
    public class LocalResources
    {
        private string exePath;

        public LocalResources(string exePath)
        {
            this.exePath = exePath;
        }

        public string GetLatestVersion()
        {
            Logger.Info(String.Format("LocalVersion Check: {0}...", exePath));
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(exePath);
            Logger.Info(String.Format("LocalVersion: {0} ({1})", fvi.ProductVersion, exePath));
            // Returned unparsed; UpdateThread passes it to new Version, so it must be dotted
            // numeric text.
            return fvi.ProductVersion;
        }
    }
}
