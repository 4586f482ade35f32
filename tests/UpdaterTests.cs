/*
 * Runs end-to-end tests of the updater. A fixture starts a python HTTP server on a free loopback
 * port and routes requests to it through http_proxy. Each test gets a fresh game folder at version
 * 1.00, with Updater.exe and DotNetZip.dll copied into its Updater subfolder, which becomes the
 * current directory. Tests write patch zips and version lists into the served folder. They then
 * either drive FrmUpdater in this process, pumping messages through Until, or start Updater.exe
 * and the game under mono, and check logs, files and product versions. Parallel runs are off
 * because tests share the current directory, the environment variable, the server and the game
 * process name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Updater.Tests
{
    // The stand-in patch site (stubs/site.py) on a free loopback port, reached through http_proxy.
    public class Site : IDisposable
    {
        /// <summary>
        /// Four directories above the test output folder; the server runs from here as
        /// stubs/site.py, and Game reads prebuilt executables under out/.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        /// <summary>
        /// Unique per fixture; each UpdaterTests constructor deletes and recreates it, so every
        /// test starts with an empty served tree.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid());
        private readonly Process server;

        public Site()
        {
            // Binding port 0 lets the OS pick a free port, and stopping the listener releases it
            // so the server can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Standard error is redirected and drained asynchronously on the next line so server
            // output is consumed while the tests run.
            server = Process.Start(new ProcessStartInfo("python3", String.Format("stubs/site.py {0} {1}", port, Folder))
                { WorkingDirectory = Root, UseShellExecute = false, RedirectStandardError = true });
            server.BeginErrorReadLine();
            // Set for the whole process, so the updater's requests for the patch URL reach the
            // server, and processes started later inherit it.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            // Blocks until the server accepts a connection, failing after Until's 60 seconds.
            UpdaterTests.Until(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
        }

        public void Dispose()
        {
            server.Kill();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// xUnit shares one Site across the class but builds a new instance for each test, so the
    /// constructor and Dispose bracket every test.
    /// </summary>
    public class UpdaterTests : IClassFixture<Site>, IDisposable
    {
        private const string Url = "http://www.daldalix.example/products/RefRain/patches/";
        /// <summary>
        /// The field initializer runs before the constructor body changes the current directory, so
        /// startDirectory holds the original one for Dispose to restore.
        /// </summary>
        private readonly string patches, game, updater, startDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// Counts dialogs the answering timer has clicked.
        /// </summary>
        private int dialogs;
        private System.Windows.Forms.Timer answering;
        /// <summary>
        /// Processes launched by Start; Dispose kills any that are still running.
        /// </summary>
        private readonly List<Process> started = new List<Process>();

        public UpdaterTests(Site site)
        {
            patches = Path.Combine(site.Folder, "products/RefRain/patches");
            // Clears the previous test's patches and version files.
            if (Directory.Exists(site.Folder))
            {
                Directory.Delete(site.Folder, true);
            }
            Directory.CreateDirectory(patches);
            game = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid());
            updater = Path.Combine(game, "Updater");
            Directory.CreateDirectory(updater);
            // Every test starts with the 1.00 build as the installed game.
            File.Copy(Game("1.00"), Path.Combine(game, "RefRain.exe"));
            foreach (string file in new[] { "Updater.exe", "DotNetZip.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(updater, file));
            }
            // Relative paths such as ../RefRain.exe, ../Config.txt, updater.log and Temporary all
            // resolve from the Updater folder.
            Environment.CurrentDirectory = updater;
        }

        public void Dispose()
        {
            if (answering != null)
            {
                answering.Dispose();
            }
            // Mono names the processes that this one started after the runtime, so these are kept.
            foreach (Process process in started.Concat(Process.GetProcessesByName("RefRain")).Where(process => !process.HasExited))
            {
                // Waiting for exit makes sure each process has ended before the game folder is
                // deleted below.
                process.Kill();
                process.WaitForExit();
            }
            Environment.CurrentDirectory = startDirectory;
            Directory.Delete(game, true);
        }

        private static string Game(string version)
        {
            // For example, Game("1.9") gives out/game1.9/RefRain.exe under Root.
            return Path.Combine(Site.Root, "out/game" + version, "RefRain.exe");
        }

        private string GameVersion(string path = "../RefRain.exe")
        {
            // The default path is the game beside the Updater folder.
            return FileVersionInfo.GetVersionInfo(Path.GetFullPath(path)).ProductVersion;
        }

        // Writes a patch zip as Windows zip tools do (names in shift_jis) and returns its versions.txt line.
        private string Patch(string version, params string[] files)
        {
            // Dots are dropped from the name: 1.01 gives patch101.zip and 1.10 gives patch110.zip.
            string zipPath = Path.Combine(patches, "patch" + version.Replace(".", "") + ".zip");
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                zip.AlternateEncoding = Encoding.GetEncoding("shift_jis");
                zip.AlternateEncodingUsage = Ionic.Zip.ZipOption.Always;
                foreach (string file in files)
                {
                    // Any other entry holds its own name followed by the version, such as
                    // data.txt1.02, so a test can read back which patch wrote a file.
                    zip.AddEntry(file, file == "RefRain.exe" ? File.ReadAllBytes(Game(version)) : Encoding.UTF8.GetBytes(file + version));
                }
                zip.Save(zipPath);
            }
            // Fields are tab-separated: version, download URL, and the zip's byte size on disk.
            return String.Format("{0}\t{1}{2}\t{3}", version, Url, Path.GetFileName(zipPath), new FileInfo(zipPath).Length);
        }

        private void Publish(string latest, params string[] versions)
        {
            // version.txt ends in CRLF, while versions.txt lines are joined with bare LF.
            File.WriteAllText(Path.Combine(patches, "version.txt"), latest + "\r\n");
            File.WriteAllText(Path.Combine(patches, "versions.txt"), String.Join("\n", versions));
        }

        private static void NoConfirm()
        {
            // Written beside the game so the updater applies patches without showing a confirm
            // dialog.
            File.WriteAllText("../Config.txt", "[RefRain]\r\nEnableUpdateConfirm=false\r\n");
        }

        private static string Log(string path = "updater.log")
        {
            // OpenOrCreate makes a missing log read as empty, and FileShare.ReadWrite allows
            // reading while the updater still holds the log open.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        internal static void Until(Func<bool> done)
        {
            // Polls every 10 ms. DoEvents lets the in-process form and the answering timer run on
            // this thread, and the assertion fails the test after 60 seconds.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static string Text(Form form, string control)
        {
            // Searches nested controls and takes the first match; a missing name throws.
            return form.Controls.Find(control, true)[0].Text;
        }

        // The window as Program opens it; Run pumps its messages until it shows the status (and button).
        private FrmUpdater Show()
        {
            FrmUpdater form = new FrmUpdater(Path.Combine(updater, "../RefRain.exe"), false);
            form.Show();
            return form;
        }

        private FrmUpdater Run(string status, string button = null)
        {
            FrmUpdater form = Show();
            // Waits for the status text and, when given, the button text.
            Until(() => Text(form, "StatusLabel") == status && (button == null || Text(form, "CancelBtn") == button));
            return form;
        }

        private void AnswerDialogs(bool yes, bool noMoreConfirm)
        {
            // A Windows Forms timer ticks only while messages are pumped, that is, inside Until.
            answering = new System.Windows.Forms.Timer { Interval = 50, Enabled = true };
            answering.Tick += delegate
            {
                Form dialog = Application.OpenForms["FrmDialog"];
                // Checking for DialogResult.None keeps a dialog that was already clicked but not
                // yet closed from being counted twice.
                if (dialog != null && dialog.Visible && dialog.DialogResult == DialogResult.None)
                {
                    dialogs++;
                    ((CheckBox)dialog.Controls["NoConfirmCheck"]).Checked = noMoreConfirm;
                    ((Button)dialog.Controls[yes ? "YesButton" : "NoButton"]).PerformClick();
                }
            };
        }

        private Process Start(string directory, string file, string arguments = "")
        {
            // Standard input is redirected so a test can close it; for the game executable, that
            // ends its wait for a line.
            started.Add(Process.Start(new ProcessStartInfo("mono", file + " " + arguments)
                { WorkingDirectory = directory, UseShellExecute = false, RedirectStandardInput = true }));
            return started.Last();
        }

        [Fact]
        public void UpdateUnpacksThePatchAndOffersTheNewVersion()
        {
            NoConfirm();
            Publish("1.01", Patch("1.01", "RefRain.exe", "data/stage.dat"));
            // No dialog appears because NoConfirm disabled confirmation.
            FrmUpdater form = Run("バージョンアップが完了しました。", "新Ver.を起動");
            Assert.Equal("1.01", GameVersion());
            // The replaced 1.00 executable is expected to be kept under old/ver100.
            Assert.Equal("1.00", GameVersion("../old/ver100/RefRain.exe"));
            Assert.Equal("data/stage.dat1.01", File.ReadAllText("../data/stage.dat"));
            Assert.Contains("[Info ] バージョンアップが完了しました。", Log());
            ((Button)form.Controls["CancelBtn"]).PerformClick();
            // The button click is expected to close and dispose the window.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void UpToDateClosesItselfAndRestartsTheGame()
        {
            File.Copy(Game("1.01"), "../RefRain.exe", true);
            Publish("1.01");
            Process process = Start(updater, "Updater.exe");
            process.StandardInput.Close();
            Assert.True(process.WaitForExit(60000));
            // The game appends one line when it starts, so waiting for the newline avoids reading
            // a partial write.
            Until(() => Log("../game.log").EndsWith("\n"));
            // Expects the updater to have started the 1.01 game with the --updated argument.
            Assert.Equal("1.01 --updated\n", Log("../game.log"));
            Assert.Contains("最新版です。", Log());
        }

        [Fact]
        public void FromConfigStaysOpenAndStartsNoGame()
        {
            File.Copy(Game("1.01"), "../RefRain.exe", true);
            Publish("1.01");
            Process process = Start(updater, "Updater.exe", "--config");
            Until(() => Log().Contains("最新版です。"));
            // A second's grace shows that with --config the updater stays open after reaching its
            // final status.
            Thread.Sleep(1000);
            Assert.False(process.HasExited);
            // xdotool sends Escape to the focused window, which is expected to close the updater.
            Process.Start("xdotool", "key Escape").WaitForExit();
            Assert.True(process.WaitForExit(60000));
            Assert.Empty(Process.GetProcessesByName("RefRain"));
        }

        [Fact]
        public void GameExePathIsCheckedAndStarted()
        {
            string other = Path.Combine(game, "other");
            Directory.CreateDirectory(other);
            File.Copy(Game("1.01"), Path.Combine(other, "RefRain.exe"));
            Publish("1.01");
            // The argument points at another game executable, so the updated game's log is
            // expected beside it and not in the default folder.
            Process process = Start(updater, "Updater.exe", Path.Combine(other, "RefRain.exe"));
            process.StandardInput.Close();
            Assert.True(process.WaitForExit(60000));
            Until(() => Log(Path.Combine(other, "game.log")).EndsWith("\n"));
            Assert.Equal("1.01 --updated\n", Log(Path.Combine(other, "game.log")));
            Assert.False(File.Exists("../game.log"));
        }

        [Fact]
        public void ConfirmYesWithTheCheckBoxAsksNoMore()
        {
            Publish("1.01", Patch("1.01", "RefRain.exe"));
            AnswerDialogs(true, true);
            // The first run answers yes with the checkbox ticked, which should save
            // EnableUpdateConfirm=false; after restoring 1.00, the second run must show no dialog.
            Run("バージョンアップが完了しました。").Close();
            Assert.Equal(1, dialogs);
            Assert.Contains("EnableUpdateConfirm=false", File.ReadAllText("../Config.txt"));
            File.Copy(Game("1.00"), "../RefRain.exe", true);
            Run("バージョンアップが完了しました。").Close();
            Assert.Equal(1, dialogs);
            Assert.Equal("1.01", GameVersion());
        }

        [Fact]
        public void ConfirmNoCancelsTheUpdate()
        {
            // Confirmation is on here, written with LF line endings.
            File.WriteAllText("../Config.txt", "[RefRain]\nEnableUpdateConfirm=on\n");
            Publish("1.01", Patch("1.01", "RefRain.exe"));
            AnswerDialogs(false, true);
            Run("バージョンアップをキャンセルしました。", "旧Ver.を起動").Close();
            Assert.Equal(1, dialogs);
            Assert.Equal("1.00", GameVersion());
            // Answering no must not save the ticked checkbox.
            Assert.DoesNotContain("false", File.ReadAllText("../Config.txt"));
        }

        [Fact]
        public void CancelStopsTheDownloadAndRemovesTemporary()
        {
            NoConfirm();
            string line = Patch("1.01", "RefRain.exe");
            // 64 << 20 is 67108864 random bytes. They overwrite the small zip after its line
            // recorded the real size, so the download runs long enough to cancel while Temporary
            // exists.
            byte[] big = new byte[64 << 20];
            new Random().NextBytes(big);
            File.WriteAllBytes(Path.Combine(patches, "patch101.zip"), big);
            Publish("1.01", line);
            FrmUpdater form = Show();
            // SpinUntil polls without pumping messages, unlike Until.
            Assert.True(SpinWait.SpinUntil(() => Directory.Exists("Temporary"), 60000));
            ((Button)form.Controls["CancelBtn"]).PerformClick();
            Assert.True(form.IsDisposed);
            Assert.False(Directory.Exists("Temporary"));
            Assert.Equal("1.00", GameVersion());

            // Cancelled while the update is about to ask to confirm the version, before the window shows it.
            File.Delete("../Config.txt");
            // Removing the log lets the wait below see only this run's messages.
            File.Delete("updater.log");
            form = Show();
            Assert.True(SpinWait.SpinUntil(() => Log().Contains("バージョン一覧を取得中..."), 60000));
            // If Close blocks for 60 seconds, FailFast ends the test process instead of hanging
            // the run.
            using (new System.Threading.Timer(state => Environment.FailFast("the window hangs in closing"), null, 60000, Timeout.Infinite))
            {
                form.Close();
            }
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void NewerVersionsAreUnpackedInOrderWithTheGameExeLast()
        {
            NoConfirm();
            // Besides two real patches, the list holds a comment line, blank lines and a 1.00
            // entry whose zip does not exist; success shows those lines are not downloaded.
            Publish("1.02", "# version\turl\tsize", "", "1.00\t" + Url + "missing.zip\t1",
                Patch("1.01", "RefRain.exe", "データ/ステージ.txt", "data.txt"), "", Patch("1.02", "data.txt"));
            Run("バージョンアップが完了しました。").Close();
            Assert.Equal("データ/ステージ.txt1.01", File.ReadAllText("../データ/ステージ.txt"));
            Assert.Equal("data.txt1.02", File.ReadAllText("../data.txt"));
            // data.txt from 1.01 is expected under old/ver101 once 1.02 replaces it.
            Assert.Equal("data.txt1.01", File.ReadAllText("../old/ver101/data.txt"));
            Assert.Equal("1.00", GameVersion("../old/ver100/RefRain.exe"));
            string log = Log();
            // The game executable's log line must come after data.txt's.
            Assert.True(log.IndexOf("\nRefRain.exe") > log.IndexOf("\ndata.txt"));

            // Versions compare by their numbers: 1.10 is newer than 1.9.
            File.Copy(Game("1.9"), "../RefRain.exe", true);
            Publish("1.10", "1.9\t" + Url + "missing.zip\t1", Patch("1.10", "data.txt"));
            Run("バージョンアップが完了しました。").Close();
            Assert.Equal("data.txt1.10", File.ReadAllText("../data.txt"));
        }

        [Fact]
        public void FailuresEndInTheirMessages()
        {
            NoConfirm();
            string line = Patch("1.01", "RefRain.exe");
            // Replacing the size with 1 makes the recorded size disagree with the download.
            Publish("1.01", line.Substring(0, line.LastIndexOf('\t')) + "\t1");
            Run("バージョン1.01のダウンロードに失敗しました。").Close();
            Assert.Equal("1.00", GameVersion());

            // Without version.txt the latest version cannot be fetched.
            File.Delete(Path.Combine(patches, "version.txt"));
            Run("バージョンアップに失敗しました。ネットワーク接続を確認して下さい。", "旧Ver.を起動").Close();

            File.Delete("updater.log");
            // A directory named updater.log leaves the log unwritable, which should end in the
            // write-permission message.
            Directory.CreateDirectory("updater.log");
            Run("フォルダへの書き込み権限がない為バージョンアップできません。", "ゲームを起動").Close();
        }

        [Fact]
        public void SecondUpdaterBringsTheFirstForwardAndExits()
        {
            File.Copy(Game("1.01"), "../RefRain.exe", true);
            Publish("1.01");
            // The game is already running, so the first updater waits for it to exit.
            Process playing = Start(game, "RefRain.exe");
            Until(() => Log("../game.log").EndsWith("\n"));
            Process first = Start(updater, "Updater.exe");
            first.StandardInput.Close();
            Until(() => Log().Contains("RefRain.exeの終了を待っています..."));
            Process second = Start(updater, "Updater.exe");
            // The second updater must exit with code 0 while the first keeps waiting and never
            // reaches the up-to-date status.
            Assert.True(second.WaitForExit(60000));
            Assert.Equal(0, second.ExitCode);
            Assert.False(first.HasExited);
            Assert.DoesNotContain("最新版です。", Log());
            // Closing the game's input ends it, letting the first updater finish and restart the
            // game with --updated.
            playing.StandardInput.Close();
            Assert.True(first.WaitForExit(60000));
            Until(() => Log("../game.log").EndsWith("--updated\n"));
        }
    }
}
