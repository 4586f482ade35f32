/*
 * Fetches update data over HTTP from a fixed base address: a one-line latest version file, a
 * tab-separated version list and one zip patch per version. DownloadVersion streams a patch into a
 * fresh Temporary folder, reporting progress to the form and polling the worker's stop flag, then
 * checks the byte count against the listed size. It then extracts every entry into the parent
 * folder, moving each file it replaces into old/ver plus the previous version. The entry named
 * refrain.exe is extracted after all others.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Updater
{
    public class RemoteResources
    {
        private string latestVersion;
        private string BASEURL = @"http://www.daldalix.example/products/RefRain/patches/";

        /// <summary>
        /// Returns the first line of version.txt as plain text; UpdateThread parses it with new
        /// Version.
        /// </summary>
        internal string GetLatestVersion()
        {
            if (latestVersion != null)
            {
                return latestVersion;
            }
            WebClient webClient = new WebClient();
            Stream stream = webClient.OpenRead(BASEURL + @"version.txt");
            StreamReader sr = new StreamReader(stream);
            String line = sr.ReadLine();
            sr.Close();
            stream.Close();
            return line;
        }
        internal List<VersionInfo> GetVersions()
        {
            List<VersionInfo> versionInfos = new List<VersionInfo>();
            WebClient webClient = new WebClient();
            Stream stream = webClient.OpenRead(BASEURL + @"versions.txt");
            StreamReader sr = new StreamReader(stream);
            while (!sr.EndOfStream)
            {
                string line = sr.ReadLine();
                // Skips blank lines and lines starting with '#'. Every other line must parse as a
                // VersionInfo, or the exception propagates to UpdateThread's catch.
                if (line.Length > 0 && !Regex.IsMatch(line, "^#.*"))
                {
                    versionInfos.Add(VersionInfo.parse(line));
                }
            }
            sr.Close();
            stream.Close();
            return versionInfos;
        }

        internal void DownloadVersion(UpdateThread thread, string previousVersion, VersionInfo versionInfo)
        {
            // Dots are removed for file and folder names, e.g. "1.2.3" becomes "123", giving
            // Temporary/patch123.zip and ../old/ver123.
            string plainNextVersion = versionInfo.Version.Replace(".", "");
            string plainPreviousVersion = previousVersion.Replace(".", "");
            // 一時フォルダを作成
            if (Directory.Exists("Temporary"))
            {
                Directory.Delete("Temporary", true);
            }
            Directory.CreateDirectory("Temporary");
            String filePath = String.Format(@"Temporary/patch{0}.zip", plainNextVersion);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(versionInfo.Url);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream stream = response.GetResponseStream();
            BinaryReader source = new BinaryReader(stream);
            // The header must be present and fit in an int. It drives only the percentage; success
            // is judged against versionInfo.Size.
            int contentLength = int.Parse(response.Headers.Get("Content-Length"));
            int downloaded = 0;
            FileStream destination = new FileStream(filePath, FileMode.Create);
            byte[] buffer = new byte[4096];
            int bytesRead;
            while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
            {
                // On stop, the partial file and the Temporary folder are removed and the method
                // returns without extracting.
                if (thread.IsStop)
                {
                    destination.Close();
                    source.Close();
                    stream.Close();
                    Directory.Delete("Temporary", true);
                    return;
                }
                destination.Write(buffer, 0, bytesRead);
                downloaded += bytesRead;
                // Computed in double so downloaded*100 cannot overflow int; e.g. 2048 of 8192
                // bytes gives 25.
                thread.form.UpdateProgress((int)((double)downloaded * 100 / contentLength));
            }
            destination.Close();
            source.Close();
            stream.Close();

            // A size mismatch sets IsStop, so UpdateThread applies no later versions and ends its
            // run.
            if (downloaded != versionInfo.Size)
            {
                thread.form.UpdateStatus(String.Format("バージョン{0}のダウンロードに失敗しました。", versionInfo.Version));
                thread.IsStop = true;
                return;
            }
            // zipファイルを解凍して展開
            thread.form.UpdateStatus(String.Format("バージョン{0}のファイルを解凍中...", versionInfo.Version));
            Ionic.Zip.ZipEntry deferred = null;
            // Entry names are decoded as Shift_JIS.
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(filePath, new Ionic.Zip.ReadOptions { Encoding = Encoding.GetEncoding("shift_jis") }))
            {
                foreach (Ionic.Zip.ZipEntry e in zip)
                {
                    // refrain.exe, matched case-insensitively, is held back and extracted after
                    // every other entry.
                    if (e.FileName.ToLower().Equals("refrain.exe"))
                    {
                        deferred = e;
                        continue;
                    }
                    ExtractZipEntry(thread, versionInfo, plainPreviousVersion, e);
                }
                if (deferred != null)
                {
                    ExtractZipEntry(thread, versionInfo, plainPreviousVersion, deferred);
                }
            }
            Directory.Delete("Temporary", true);
        }

        /// <summary>
        /// Extracts one entry into the parent folder, first moving any existing file it would
        /// overwrite into the backup folder named after the previous version.
        /// </summary>
        private static void ExtractZipEntry(UpdateThread thread, VersionInfo versionInfo, string plainPreviousVersion, Ionic.Zip.ZipEntry entry)
        {
            thread.form.UpdateStatus(
                String.Format("バージョン{0}のファイルを解凍中...\n{1}", versionInfo.Version, entry.FileName));
            // Rejects an entry whose combined path resolves outside the parent folder. The
            // IOException ends the whole run through UpdateThread's catch.
            if (!System.IO.Path.GetFullPath(System.IO.Path.Combine("../", entry.FileName)).StartsWith(System.IO.Path.GetFullPath("../")))
            {
                throw new IOException(String.Format("{0} is outside the game folder", entry.FileName));
            }
            // 古いバージョンのファイルを退避
            if (System.IO.File.Exists(System.IO.Path.Combine("../", entry.FileName)))
            {
                String oldDirectory = String.Format("../old/ver{0}", plainPreviousVersion);
                // An earlier backup with the same name is deleted first, because File.Move fails
                // when the destination exists.
                if (System.IO.File.Exists(System.IO.Path.Combine(oldDirectory, entry.FileName)))
                {
                    System.IO.File.Delete(System.IO.Path.Combine(oldDirectory, entry.FileName));
                }
                // Creates backup subfolders matching the entry's own subfolders, e.g. data/a.bin
                // needs old/ver123/data.
                string entryDir = System.IO.Path.GetDirectoryName(System.IO.Path.Combine(oldDirectory, entry.FileName));
                if (!System.IO.Directory.Exists(entryDir))
                {
                    System.IO.Directory.CreateDirectory(entryDir);
                }
                System.IO.File.Move(System.IO.Path.Combine("../", entry.FileName),
                                    System.IO.Path.Combine(oldDirectory, entry.FileName));
            }
            entry.Extract("../");
        }
    }
}
