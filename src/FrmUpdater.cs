/*
 * Main updater window. At load it starts UpdateThread.Run on a worker thread, and that worker
 * reports status, progress, button captions and confirmation prompts back onto the window's thread
 * through BeginInvoke. syncObject and IsClosing tie closing to those reports: once closing is
 * flagged under the lock, later reports are dropped instead of posted to a form being torn down.
 * Closing asks the worker to stop and then waits for it. A timer closes the window by itself when
 * no newer version was found outside config mode.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace Updater
{
    public partial class FrmUpdater : Form
    {
        private delegate void UpdateStatusDelegate(string message);
        private UpdateStatusDelegate updateStatusDelegate;

        private delegate void UpdateProgressDelegate(int percentage);
        private UpdateProgressDelegate updateProgressDelegate;

        private delegate bool ShowConfirmDialogDelegate(string version);
        private ShowConfirmDialogDelegate showConfirmDialogDelegate;

        private delegate void UpdateButtonTextDelegate(string text);
        private UpdateButtonTextDelegate updateButtonTextDelegate;

        /// <summary>
        /// Held around each IsClosing check and its BeginInvoke, so no report is posted after
        /// closing has been flagged.
        /// </summary>
        private object syncObject = new object();
        private UpdateThread updateThread;
        private Thread thread;
        private bool IsClosing;
        private bool fromConfig;

        public FrmUpdater(string exePath, bool fromConfig)
        {
            this.fromConfig = fromConfig;
            updateThread = new UpdateThread(this, exePath, fromConfig);
            InitializeComponent();
        }

        private void FrmUpdater_Load(object sender, EventArgs e)
        {
            // Run executes off the window's thread so the form stays responsive, and its reports
            // come back through the methods below.
            thread = new Thread(updateThread.Run);
            thread.Start();
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void FrmUpdater_FormClosing(object sender, FormClosingEventArgs e)
        {
            // UpdateStatus takes the same lock inside this block. Monitor locks are reentrant, so
            // the call does not block, and since IsClosing is still false the message is still
            // posted.
            lock (syncObject)
            {
                UpdateStatus("アップデートを中断しています...");
                updateThread.Stop();
                IsClosing = true;
            }
            // Blocks the window's thread until Run returns. Reports made after IsClosing is set
            // are skipped rather than queued, so they add no work for this thread.
            thread.Join();
        }

        public void UpdateStatus(string message)
        {
            Logger.Info(message);
            lock (syncObject)
            {
                if (!IsClosing)
                {
                    updateStatusDelegate = new UpdateStatusDelegate(UpdateStatusFromSameThread);
                    this.BeginInvoke(updateStatusDelegate, message);
                }
            }
        }

        public void UpdateStatusFromSameThread(string message)
        {
            StatusLabel.Text = message;
        }

        public void UpdateProgress(int percentage)
        {
            lock (syncObject)
            {
                if (!IsClosing)
                {
                    updateProgressDelegate = new UpdateProgressDelegate(UpdateProgressFromSameThread);
                    this.BeginInvoke(updateProgressDelegate, percentage);
                }
            }
        }

        public void UpdateProgressFromSameThread(int percentage)
        {
            ProgressBar.Value = percentage;
            // Width 3 right-aligns the number, so 7 becomes "  7%" and 100 becomes "100%".
            PercentageLabel.Text = String.Format("{0, 3}%", percentage);
        }

        public bool ShowConfirmDialog(string version)
        {
            showConfirmDialogDelegate = new ShowConfirmDialogDelegate(ShowConfirmDialogFromSameThread);
            IAsyncResult result = this.BeginInvoke(showConfirmDialogDelegate, version);
            // Polls every 100 ms instead of blocking, so if the form starts closing meanwhile the
            // worker gets false, which it treats as a refusal.
            while (!result.AsyncWaitHandle.WaitOne(100))
            {
                if (IsClosing)
                {
                    return false;
                }
            }
            return (bool)this.EndInvoke(result);
        }

        public bool ShowConfirmDialogFromSameThread(string version)
        {
            FrmDialog frm = new FrmDialog(version);
            // Modal over the updater window. Only the Yes button yields true; No, Escape or
            // closing the dialog all count as no.
            DialogResult rst = frm.ShowDialog(this);
            frm.Dispose();
            return rst == DialogResult.Yes;
        }

        public void UpdateButtonText(string text)
        {
            lock (syncObject)
            {
                if (!IsClosing)
                {
                    updateButtonTextDelegate = new UpdateButtonTextDelegate(UpdateButtonTextFromSameThread);
                    this.BeginInvoke(updateButtonTextDelegate, text);
                }
            }
        }

        public void UpdateButtonTextFromSameThread(string text)
        {
            CancelBtn.Text = text;
        }

        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            // Only a "no update needed" result closes the window automatically. In config mode the
            // window stays open until the user closes it.
            if (updateThread.Status == UpdateThread.UpdateStatus.STATUS_NOT_MODIFIED && !fromConfig)
            {
                Close();
            }
        }
    }
}
