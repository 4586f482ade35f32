/*
 * Holds one entry of the remote version list: the version text, the patch URL and the expected
 * patch size in bytes.
 */
using System;

namespace Updater
{
    class VersionInfo
    {
        private string version;
        private string url;
        private int size;

        public string Version
        {
            get { return version; }
            set { version = value; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public int Size
        {
            get { return size; }
            set { size = value; }
        }

        public VersionInfo() { }

        public VersionInfo(string version, string url, int size)
        {
            this.version = version;
            this.url = url;
            this.size = size;
        }

        /// <summary>
        /// Expects tab-separated fields in the order version, URL and size, e.g. 1.2, a URL and
        /// 1048576. Fewer than three fields throws IndexOutOfRangeException, a non-numeric size
        /// throws FormatException, and extra fields are ignored.
        /// </summary>
        public static VersionInfo parse(string versionInfoText)
        {
            VersionInfo versionInfo = new VersionInfo();
            string[] items = versionInfoText.Split('\t');
            versionInfo.version = items[0];
            versionInfo.url = items[1];
            versionInfo.size = int.Parse(items[2]);
            return versionInfo;
        }
    }
}
