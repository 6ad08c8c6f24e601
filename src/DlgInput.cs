/*
 * Shows a small modal dialog that either takes a short free-text message or edits a
 * comma-separated list of MAC addresses, depending on Mode. The caller sets Mode, and MacAddress
 * for MAC mode, before the form loads, because DlgInput_Load reads both to choose the title,
 * label, length limit and starting text. OK runs btnOK_Click, which checks MAC input, stores the
 * text and closes with DialogResult.OK. A bad format shows an error and leaves the dialog open.
 */
using Microsoft.HomeServer.Controls;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    public class DlgInput : Form
    {
        /// <summary>
        /// Stays null after Cancel and after an empty MAC entry, because only the final lines of
        /// btnOK_Click assign it.
        /// </summary>
        private string message;
        private string macAddress;
        private InputMode mode;

        private IContainer components;
        private PropertyPageEditableTextBoxField MessageTextbox;
        private Label lblLabelText;
        private QButton CancelationButton;
        private QButton okButton;
        private Label HelpLabel;

        public DlgInput()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return message; }
        }


        public string MacAddress
        {
            get { return macAddress; }
            set { macAddress = value; }
        }

        public InputMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {

            if (mode == InputMode.Mac)
            {
                if (MessageTextbox.Text.Length == 0)
                {
                    // Empty input is accepted as clearing the list. This path returns before
                    // Message is set.
                    macAddress = string.Empty;
                    DialogResult = DialogResult.OK;
                    return;
                }
                // One address in the form xx:xx:xx:xx:xx:xx is 17 characters, so anything longer
                // must contain a comma separator.
                if (MessageTextbox.Text.Length > 17 && !MessageTextbox.Text.Contains(","))
                {

                    QMessageBox.Show("Illegal format, use , as seperator e.g:00:00:00:00:00:00,11:11:11:11:11:11","Error");
                    return;
                }
                // Dropping a trailing comma keeps Split from yielding an empty last entry, which
                // would fail the six-part check. It also trims the text later copied into Message.
                if (MessageTextbox.Text.EndsWith(","))
                    MessageTextbox.Text = MessageTextbox.Text.Substring(0, MessageTextbox.Text.Length - 1);

                string[] alladdress = MessageTextbox.Text.Split(new char[] { ',' });

                foreach (string address in alladdress)
                {
                    string[] parts = address.Split(new char[] { ':' });
                    // Colons are tried first, then dashes, so 00-11-22-33-44-55 also passes. Only
                    // the number of parts is checked.
                    if (parts.Length != 6)
                        parts = address.Split(new char[] { '-' });

                    if (parts.Length != 6)
                    {
                        QMessageBox.Show("Illegal MAC Address format! Should be:xx:xx:xx:xx:xx:xx", "Error");
                        
                        return;
                    }

                }
                macAddress = MessageTextbox.Text;

            }
            message = MessageTextbox.Text;
            DialogResult = DialogResult.OK;
        }

        private void DlgInput_Load(object sender, EventArgs e)
        {
            if (mode == InputMode.Mac)
            {
                Text = "Edit Mac address";
                lblLabelText.Text = "Mac address:";
                // With 17 characters per address and one comma between each, this fits 20 full
                // addresses (20*17+19 = 359).
                MessageTextbox.MaxLength = 359;
                // Prefills from MacAddress, so that property must be set before the form is shown.
                MessageTextbox.Text = macAddress;
                HelpLabel.Visible = true;
            }
            else
            {
                Text = "Send message";
                lblLabelText.Text = "Message:";
                MessageTextbox.MaxLength = 50;
                // Message mode always starts empty, replacing the designer's placeholder text.
                MessageTextbox.Text = string.Empty;
                HelpLabel.Visible = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.MessageTextbox = new PropertyPageEditableTextBoxField();
            this.lblLabelText = new Label();
            this.CancelationButton = new QButton();
            this.okButton = new QButton();
            this.HelpLabel = new Label();
            this.SuspendLayout();
            // 
            // MessageTextbox
            // 
            this.MessageTextbox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.MessageTextbox.BackColor = Color.FromArgb(255, 255, 255);
            this.MessageTextbox.BorderStyle = BorderStyle.FixedSingle;
            this.MessageTextbox.Font = new Font("Tahoma", 8f);
            this.MessageTextbox.ForeColor = SystemColors.WindowText;
            this.MessageTextbox.Location = new Point(19, 24);
            this.MessageTextbox.MaxLength = 50;
            this.MessageTextbox.Name = "MessageTextbox";
            this.MessageTextbox.Size = new Size(401, 20);
            this.MessageTextbox.TabIndex = 4;
            this.MessageTextbox.Text = "00:00:00:00:00:00";
            // 
            // lblLabelText
            // 
            this.lblLabelText.AutoSize = true;
            this.lblLabelText.Location = new Point(16, 8);
            this.lblLabelText.Name = "lblLabelText";
            this.lblLabelText.Size = new Size(30, 13);
            this.lblLabelText.TabIndex = 6;
            this.lblLabelText.Text = "xxxx:";
            // 
            // CancelationButton
            // 
            this.CancelationButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.CancelationButton.AutoSize = true;
            this.CancelationButton.BackColor = Color.Transparent;
            this.CancelationButton.DialogResult = DialogResult.Cancel;
            this.CancelationButton.DisabledForeColor = Color.FromArgb(153, 153, 153);
            this.CancelationButton.FlatAppearance.BorderSize = 0;
            this.CancelationButton.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.CancelationButton.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.CancelationButton.FlatStyle = FlatStyle.Flat;
            this.CancelationButton.Font = new Font("Tahoma", 8f);
            this.CancelationButton.ForeColor = Color.FromArgb(0, 0, 0);
            this.CancelationButton.IsHovered = false;
            this.CancelationButton.IsPressed = false;
            this.CancelationButton.Location = new Point(264, 75);
            this.CancelationButton.Margins = 0;
            this.CancelationButton.MaximumSize = new Size(360, 21);
            this.CancelationButton.MinimumSize = new Size(72, 21);
            this.CancelationButton.Name = "CancelationButton";
            this.CancelationButton.Size = new Size(75, 21);
            this.CancelationButton.TabIndex = 7;
            this.CancelationButton.Text = "&Cancel";
            this.CancelationButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.AutoSize = true;
            this.okButton.BackColor = Color.Transparent;
            this.okButton.DisabledForeColor = Color.FromArgb(153, 153, 153);
            this.okButton.FlatAppearance.BorderSize = 0;
            this.okButton.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.okButton.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.okButton.FlatStyle = FlatStyle.Flat;
            this.okButton.Font = new Font("Tahoma", 8f);
            this.okButton.ForeColor = Color.FromArgb(0, 0, 0);
            this.okButton.IsHovered = false;
            this.okButton.IsPressed = false;
            this.okButton.Location = new Point(345, 75);
            this.okButton.Margins = 0;
            this.okButton.MaximumSize = new Size(360, 21);
            this.okButton.MinimumSize = new Size(72, 21);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 21);
            this.okButton.TabIndex = 5;
            this.okButton.Text = "&OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new EventHandler(this.btnOK_Click);
            // 
            // HelpLabel
            // 
            this.HelpLabel.AutoSize = true;
            this.HelpLabel.Location = new Point(19, 51);
            this.HelpLabel.Name = "HelpLabel";
            this.HelpLabel.Size = new Size(321, 13);
            this.HelpLabel.TabIndex = 8;
            this.HelpLabel.Text = "MAC should have this format 00:00:00:00:00:00 Use , as seperator";
            this.HelpLabel.Visible = false;
            // 
            // DlgInput
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.AliceBlue;
            this.CancelButton = this.CancelationButton;
            this.ClientSize = new Size(436, 108);
            this.Controls.Add(this.HelpLabel);
            this.Controls.Add(this.MessageTextbox);
            this.Controls.Add(this.lblLabelText);
            this.Controls.Add(this.CancelationButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgInput";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "XXXX";
            this.Load += new EventHandler(this.DlgInput_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
