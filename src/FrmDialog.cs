/*
 * Shows a confirmation dialog for one found version, which is put into the label on load. Choosing
 * Yes with the checkbox ticked writes a setting that turns later prompts off.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Updater
{
    public partial class FrmDialog : Form
    {
        private string version;

        public FrmDialog(string version)
        {
            this.version = version;
            InitializeComponent();
        }

        private void FrmDialog_Load(object sender, EventArgs e)
        {
            VersionLabel.Text = String.Format("バージョン{0}が見つかりました。ダウンロードしますか？", version);
        }

        [DllImport("KERNEL32.DLL")]
        private static extern UInt32 WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        private void YesButton_Click(object sender, EventArgs e)
        {
            if (NoConfirmCheck.Checked)
            {
                // Writes EnableUpdateConfirm=false under section RefRain in Config.txt one folder
                // up. UpdateThread reads this key again before each version.
                WritePrivateProfileString("RefRain", "EnableUpdateConfirm", "false", @"../Config.txt");
            }
        }
    }
}
