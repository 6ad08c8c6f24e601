/*
 * A welcome dialog whose OK button writes DWORD 0 under HKLM SOFTWARE\TelraRen\AutoExit before
 * closing, when the box is ticked.
 */
using Microsoft.HomeServer.Controls;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    /// <summary>
    /// Shown at start while ShowFirst20 is 1; "don't show again" writes 0 there.
    /// </summary>
    public class DlgFirst : Form
    {
        private Label WelcomeLabel;
        private CheckBox DontShowCheckBox;
        private QButton okButton;

        public DlgFirst()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (DontShowCheckBox.Checked)
            {
                Utility.WriteToRegistry(@"SOFTWARE\TelraRen\AutoExit", "ShowFirst20", 0, RegistryValueKind.DWord);
            }
            // The dialog closes only through this assignment, since okButton has no DialogResult
            // of its own; Esc does nothing because no CancelButton is set.
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.WelcomeLabel = new Label();
            this.DontShowCheckBox = new CheckBox();
            this.okButton = new QButton();
            this.SuspendLayout();
            this.WelcomeLabel.Location = new Point(12, 12);
            this.WelcomeLabel.Size = new Size(410, 60);
            this.WelcomeLabel.Text = "Welcome to AutoExit. Right-click a computer in the list to shut it down, reboot it, wake it up or send it a message. " +
                "Sleep, hibernate, log off and lock need the client software on the computer and the option 'Use Client' in the settings.";
            this.DontShowCheckBox.AutoSize = true;
            this.DontShowCheckBox.Location = new Point(15, 80);
            this.DontShowCheckBox.Text = "Don't show this again";
            this.okButton.Location = new Point(347, 100);
            this.okButton.Size = new Size(75, 25);
            this.okButton.Text = "&OK";
            this.okButton.Click += new EventHandler(this.btnOK_Click);
            this.AcceptButton = this.okButton;
            this.BackColor = Color.AliceBlue;
            this.ClientSize = new Size(434, 133);
            this.Controls.AddRange(new Control[] { this.WelcomeLabel, this.DontShowCheckBox, this.okButton });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgFirst";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Welcome";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
