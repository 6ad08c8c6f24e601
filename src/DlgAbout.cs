/*
 * An About dialog that shows a logo, the product name with the assembly version, and a vendor link
 * that opens Globals.TelraRenUrl; OK closes it through both Enter and Esc.
 */
using Microsoft.HomeServer.Controls;
using Microsoft.HomeServer.HomeServerConsoleTab.AutoExit.Properties;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    public class DlgAbout : Form
    {
        private PictureBox LogoPicture;
        private Label ProductLabel;
        private LinkLabel VendorLink;
        private QButton okButton;

        public DlgAbout()
        {
            InitializeComponent();
            // The version is read from this assembly's own version number at run time.
            ProductLabel.Text = "AutoExit for the home server\nVersion " + typeof(DlgAbout).Assembly.GetName().Version;
        }

        private void VendorLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Any failure to open the link is caught and shown in a message box, not thrown.
                Process.Start(Globals.TelraRenUrl);
            }
            catch (Exception exc)
            {
                UIMessage.ShowErrorMessage(String.Format("There was a problem loading the web browser:{0}", exc.Message));
            }
        }

        private void InitializeComponent()
        {
            this.LogoPicture = new PictureBox();
            this.ProductLabel = new Label();
            this.VendorLink = new LinkLabel();
            this.okButton = new QButton();
            this.SuspendLayout();
            this.LogoPicture.Image = Resources.AboutBox2;
            this.LogoPicture.Location = new Point(12, 12);
            this.LogoPicture.Size = new Size(64, 64);
            this.LogoPicture.SizeMode = PictureBoxSizeMode.Zoom;
            this.ProductLabel.Location = new Point(90, 12);
            this.ProductLabel.Size = new Size(300, 40);
            this.VendorLink.AutoSize = true;
            this.VendorLink.Location = new Point(90, 56);
            this.VendorLink.Text = Globals.TelraRenUrl;
            this.VendorLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.VendorLink_LinkClicked);
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(315, 90);
            this.okButton.Size = new Size(75, 25);
            this.okButton.Text = "&OK";
            this.AcceptButton = this.okButton;
            this.CancelButton = this.okButton;
            this.BackColor = Color.AliceBlue;
            this.ClientSize = new Size(402, 123);
            this.Controls.AddRange(new Control[] { this.LogoPicture, this.ProductLabel, this.VendorLink, this.okButton });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DlgAbout";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "About";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
