/*
 * Drives the update on a background thread and reports each step to FrmUpdater. Run waits until no
 * process named RefRain is running, checks that updater.log can be opened for writing and that a
 * network is available, then compares the local and remote versions. If the remote is newer, it
 * applies every listed newer version in list order, asking for confirmation per version when the
 * config allows, and passes the version just applied as the previous version for the next patch's
 * backups. Status ends as NOT_MODIFIED, UPDATED or ERROR, or stays UPDATING when stopped; the form
 * reads it to decide on closing itself.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace Updater
{
    class UpdateThread
    {
        public enum UpdateStatus
        {
            STATUS_UPDATING,
            STATUS_NOT_MODIFIED,
            STATUS_UPDATED,
            STATUS_ERROR
        };

        /// <summary>
        /// Public so RemoteResources can report progress and status through thread.form.
        /// </summary>
        public FrmUpdater form;
        private RemoteResources remoteResources;
        private LocalResources localResources;
        /// <summary>
        /// Set by the form's Stop and by RemoteResources, and read without a lock. It is only
        /// polled between steps and download chunks, so a stop takes effect at the next check.
        /// </summary>
        public bool IsStop;
        private bool fromConfig;
        private UpdateStatus status;

        public UpdateStatus Status
        {
            get { return status; }
            set { status = value; }
        }

        public UpdateThread(FrmUpdater form, string exePath, bool fromConfig)
        {
            this.form = form;
            this.remoteResources = new RemoteResources();
            this.localResources = new LocalResources(exePath);
            this.fromConfig = fromConfig;
        }

        [DllImport("KERNEL32.DLL")]
        private static extern UInt32 GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, UInt32 nSize, string lpFileName);


        public void Run()
        {
            try
            {
                this.status = UpdateStatus.STATUS_UPDATING;
                form.UpdateStatus("RefRain.exeの終了を待っています...");
                Process[] processes;
                // The process list is captured before each 100 ms sleep. The loop runs at least
                // once and ends on the first empty list, or returns early if stopped.
                do
                {
                    if (this.IsStop)
                    {
                        return;
                    }
                    processes = Process.GetProcessesByName("RefRain");
                    Thread.Sleep(100);
                } while (processes.Length > 0);

                // updater.log への書き込みによって書き込み権限の確認を行う
                StreamWriter sw = null;
                try
                {
                    // Opening for append fails when the working folder cannot be written, which
                    // ends the run as ERROR before any download.
                    sw = new StreamWriter("updater.log", true, System.Text.Encoding.UTF8);
                }
                catch (Exception)
                {
                    form.UpdateStatus("フォルダへの書き込み権限がない為バージョンアップできません。");
                    form.UpdateButtonText("ゲームを起動");
                    this.status = UpdateStatus.STATUS_ERROR;
                    return;
                }
                finally
                {
                    if (sw != null)
                    {
                        sw.Close();
                    }
                }

                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    form.UpdateStatus("有効なネットワーク接続がありません。");
                    form.UpdateButtonText("ゲームを起動");
                    this.status = UpdateStatus.STATUS_ERROR;
                    return;
                }
                form.UpdateStatus("新しいバージョンが存在するか確認しています...");
                remoteResources.GetLatestVersion();
                // Parsing throws on text such as "1.0a", which lands in the catch as ERROR. E.g.
                // local 1.2 against remote 1.3 compares to -1 and the update goes on; equal or
                // newer local ends as NOT_MODIFIED.
                if (new Version(localResources.GetLatestVersion()).CompareTo(new Version(remoteResources.GetLatestVersion())) >= 0)
                {
                    form.UpdateStatus("最新版です。");
                    form.UpdateButtonText(fromConfig ? "閉じる" : "ゲームを起動");
                    this.status = UpdateStatus.STATUS_NOT_MODIFIED;
                    return;
                }

                if (this.IsStop)
                {
                    return;
                }

                form.UpdateStatus("新しいバージョンが存在します。バージョン一覧を取得中...");
                List<VersionInfo> versions = remoteResources.GetVersions();
                string localVersion = localResources.GetLatestVersion();
                // Drops every listed version not newer than the local one. The rest keep the
                // file's order, which is the order patches are applied.
                versions.RemoveAll(delegate(VersionInfo s) {
                    return (new Version(localVersion).CompareTo(new Version(s.Version)) >= 0);
                });
                string version = localResources.GetLatestVersion();
                foreach (VersionInfo vi in versions)
                {
                    StringBuilder sb = new StringBuilder();
                    // Read again for each version, so ticking the dialog's checkbox during one
                    // prompt suppresses prompts for later versions. A missing key defaults to
                    // true; any value other than true, yes or on disables prompting.
                    GetPrivateProfileString("RefRain", "EnableUpdateConfirm", "true", sb, 256, @"../Config.txt");
                    if (sb.ToString().Equals("true") || sb.ToString().Equals("yes") || sb.ToString().Equals("on"))
                    {
                        // A refusal, or the form closing during the wait, sets IsStop and stops
                        // before this version is downloaded.
                        if (!form.ShowConfirmDialog(vi.Version))
                        {
                            form.UpdateStatus("バージョンアップをキャンセルしました。");
                            form.UpdateButtonText(fromConfig ? "閉じる" : "旧Ver.を起動");
                            this.IsStop = true;
                        }
                    }
                    if (this.IsStop)
                    {
                        form.UpdateButtonText(fromConfig ? "閉じる" : "旧Ver.を起動");
                        return;
                    }

                    form.UpdateStatus(String.Format("バージョン{0}のファイルを取得中...", vi.Version));
                    remoteResources.DownloadVersion(this, version, vi);
                    // Becomes the previous version for the next patch, so each patch's replaced
                    // files are backed up under the version they came from.
                    version = vi.Version;
                }

                // Catches a stop raised inside the last DownloadVersion, such as a size mismatch
                // or a cancel during download.
                if (this.IsStop)
                {
                    form.UpdateButtonText(fromConfig ? "閉じる" : "旧Ver.を起動");
                    return;
                }

                this.status = UpdateStatus.STATUS_UPDATED;
                form.UpdateStatus("バージョンアップが完了しました。");
                form.UpdateButtonText(fromConfig ? "閉じる" : "新Ver.を起動");

            }
            catch (Exception e)
            {
                // Any exception, whether from parsing, the network or extraction, ends the run as
                // ERROR.
                Console.WriteLine(e.StackTrace);
                Logger.Error(e.Message);
                Logger.Error(e.StackTrace);

                this.status = UpdateStatus.STATUS_ERROR;
                form.UpdateStatus("バージョンアップに失敗しました。ネットワーク接続を確認して下さい。");
                form.UpdateButtonText(fromConfig ? "閉じる" : "旧Ver.を起動");
            }
        }

        public void Stop()
        {
            this.IsStop = true;
        }
    }
}
