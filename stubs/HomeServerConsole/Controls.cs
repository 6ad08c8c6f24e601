// Stand-in for the home server console's controls (Microsoft.HomeServer.Controls): thin subclasses
// of the WinForms controls with only the members that the tab uses.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.HomeServer.Controls
{
    public class QButton : Button
    {
        public Color DisabledForeColor { get; set; }
        public bool IsHovered { get; set; }
        public bool IsPressed { get; set; }
        public int Margins { get; set; }
    }

    public static class QMessageBox
    {
        public static DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }
    }

    public class PropertyPageEditableTextBoxField : TextBox
    {
    }

    public class ConsoleToolBar : ToolStrip
    {
        public ConsoleToolBar(Control parent)
        {
            Dock = DockStyle.Top;
            BackColor = parent.BackColor;
        }
    }

    public class ConsoleToolBarButton : ToolStripButton
    {
        public ConsoleToolBarButton(string text) : base(text)
        {
            DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
        }
    }

    public class FancyListView : ListView
    {
    }

    public class RightClickMenu : ContextMenuStrip
    {
    }

    public class RightClickMenuItem : ToolStripMenuItem
    {
    }

    public static class CommonSettings
    {
        public static readonly Color ConsoleBackgroundColor = Color.White;
        public static readonly Size ListViewImageSize = new Size(16, 16);
    }

    /// <summary>
    /// The console's own dialog for shutting down the server. The server is not shut down here:
    /// the dialog only says what it stands for.
    /// </summary>
    public class ShutdownDialog : Form
    {
        public ShutdownDialog()
        {
            Text = "Shut Down Server";
            ClientSize = new Size(300, 80);
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Text = "The console would shut down the home server here.", Dock = DockStyle.Fill });
        }
    }
}
