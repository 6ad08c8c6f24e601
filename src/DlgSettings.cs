/*
 * A settings dialog. The constructor copies ShutdownSettings and the UseClient registry value into
 * the controls. OK copies them back, saves autoexit.dat in the start folder and writes UseClient.
 */
using Microsoft.HomeServer.Controls;
using Microsoft.Win32;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    /// <summary>
    /// Edits the warning message, time-out and force (autoexit.dat) and Use Client (registry).
    /// Cancel changes nothing.
    /// </summary>
    public class DlgSettings : Form
    {
        private PropertyPageEditableTextBoxField MessageTextbox;
        private NumericUpDown TimeOutUpDown;
        private CheckBox ForceCheckBox;
        private CheckBox UseClientCheckBox;
        private QButton CancelationButton;
        private QButton okButton;

        public DlgSettings()
        {
            InitializeComponent();
            MessageTextbox.Text = ShutdownSettings.WarningMessage;
            // Clamped to 0..999 because NumericUpDown throws when Value lies outside Minimum and
            // Maximum; for example, a TimeOut of 1500 from the file shows as 999 and is saved as
            // 999 if OK is pressed.
            TimeOutUpDown.Value = Math.Min(Math.Max(ShutdownSettings.TimeOut, 0), 999);
            ForceCheckBox.Checked = ShutdownSettings.UseForce;
            // A missing value reads as 1, so Use Client starts ticked.
            UseClientCheckBox.Checked = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit", "UseClient", 1) != 0;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            ShutdownSettings.WarningMessage = MessageTextbox.Text;
            ShutdownSettings.TimeOut = (int)TimeOutUpDown.Value;
            ShutdownSettings.UseForce = ForceCheckBox.Checked;
            ConfigFile.Save(Application.StartupPath + @"\autoexit.dat");
            // Needs write access to HKEY_LOCAL_MACHINE; if this throws, autoexit.dat has already
            // been saved.
            Utility.WriteToRegistry(@"SOFTWARE\TelraRen\AutoExit", "UseClient", UseClientCheckBox.Checked ? 1 : 0, RegistryValueKind.DWord);
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            Label messageLabel = new Label();
            Label timeOutLabel = new Label();
            this.MessageTextbox = new PropertyPageEditableTextBoxField();
            this.TimeOutUpDown = new NumericUpDown();
            this.ForceCheckBox = new CheckBox();
            this.UseClientCheckBox = new CheckBox();
            this.CancelationButton = new QButton();
            this.okButton = new QButton();
            this.SuspendLayout();
            messageLabel.AutoSize = true;
            messageLabel.Location = new Point(16, 8);
            messageLabel.Text = "Warning message:";
            this.MessageTextbox.Location = new Point(19, 24);
            this.MessageTextbox.Size = new Size(401, 20);
            this.MessageTextbox.MaxLength = 200;
            timeOutLabel.AutoSize = true;
            timeOutLabel.Location = new Point(16, 56);
            timeOutLabel.Text = "Time-out (seconds):";
            this.TimeOutUpDown.Location = new Point(150, 54);
            this.TimeOutUpDown.Maximum = 999;
            this.ForceCheckBox.AutoSize = true;
            this.ForceCheckBox.Location = new Point(19, 84);
            this.ForceCheckBox.Text = "Force (close programs without asking)";
            this.UseClientCheckBox.AutoSize = true;
            this.UseClientCheckBox.Location = new Point(19, 108);
            this.UseClientCheckBox.Text = "Use Client";
            this.CancelationButton.DialogResult = DialogResult.Cancel;
            this.CancelationButton.Location = new Point(264, 140);
            this.CancelationButton.Size = new Size(75, 25);
            this.CancelationButton.Text = "&Cancel";
            this.okButton.Location = new Point(345, 140);
            this.okButton.Size = new Size(75, 25);
            this.okButton.Text = "&OK";
            this.okButton.Click += new EventHandler(this.btnOK_Click);
            this.AcceptButton = this.okButton;
            this.CancelButton = this.CancelationButton;
            this.BackColor = Color.AliceBlue;
            this.ClientSize = new Size(436, 173);
            this.Controls.AddRange(new Control[] { messageLabel, this.MessageTextbox, timeOutLabel, this.TimeOutUpDown, this.ForceCheckBox, this.UseClientCheckBox, this.CancelationButton, this.okButton });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgSettings";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Settings";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
