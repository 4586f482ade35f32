namespace Updater
{
    partial class FrmDialog
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.YesButton = new System.Windows.Forms.Button();
            this.NoButton = new System.Windows.Forms.Button();
            this.NoConfirmCheck = new System.Windows.Forms.CheckBox();
            this.VersionLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // YesButton
            // 
            this.YesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.YesButton.Location = new System.Drawing.Point(54, 49);
            this.YesButton.Name = "YesButton";
            this.YesButton.Size = new System.Drawing.Size(88, 32);
            this.YesButton.TabIndex = 0;
            this.YesButton.Text = "はい(&Y)";
            this.YesButton.UseVisualStyleBackColor = true;
            this.YesButton.Click += new System.EventHandler(this.YesButton_Click);
            // 
            // NoButton
            // 
            this.NoButton.DialogResult = System.Windows.Forms.DialogResult.No;
            this.NoButton.Location = new System.Drawing.Point(148, 49);
            this.NoButton.Name = "NoButton";
            this.NoButton.Size = new System.Drawing.Size(88, 32);
            this.NoButton.TabIndex = 1;
            this.NoButton.Text = "いいえ(&N)";
            this.NoButton.UseVisualStyleBackColor = true;
            // 
            // NoConfirmCheck
            // 
            this.NoConfirmCheck.AutoSize = true;
            this.NoConfirmCheck.Location = new System.Drawing.Point(14, 97);
            this.NoConfirmCheck.Name = "NoConfirmCheck";
            this.NoConfirmCheck.Size = new System.Drawing.Size(197, 16);
            this.NoConfirmCheck.TabIndex = 2;
            this.NoConfirmCheck.Text = "次回から確認ダイアログを表示しない";
            this.NoConfirmCheck.UseVisualStyleBackColor = true;
            // 
            // VersionLabel
            // 
            this.VersionLabel.AutoSize = true;
            this.VersionLabel.Location = new System.Drawing.Point(12, 9);
            this.VersionLabel.Name = "VersionLabel";
            this.VersionLabel.Size = new System.Drawing.Size(265, 12);
            this.VersionLabel.TabIndex = 3;
            this.VersionLabel.Text = "バージョン1.000が見つかりました。ダウンロードしますか？";
            // 
            // FrmDialog
            // 
            this.AcceptButton = this.YesButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.NoButton;
            this.ClientSize = new System.Drawing.Size(287, 125);
            this.Controls.Add(this.VersionLabel);
            this.Controls.Add(this.NoConfirmCheck);
            this.Controls.Add(this.NoButton);
            this.Controls.Add(this.YesButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "更新の確認";
            this.Load += new System.EventHandler(this.FrmDialog_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button YesButton;
        private System.Windows.Forms.Button NoButton;
        private System.Windows.Forms.CheckBox NoConfirmCheck;
        private System.Windows.Forms.Label VersionLabel;
    }
}
