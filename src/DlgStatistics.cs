/*
 * Keeps the action history in a DataTable that callers pass by ref, so a loaded or created table
 * replaces their null. _Load fills it from aestatistics.dat only while it is still null.
 * AddStatistic creates the three-column table when there is no file either, and SaveDataSource
 * writes it back with its schema.
 */
using Microsoft.HomeServer.Controls;
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    /// <summary>
    /// Shows every recorded action. The table is kept in aestatistics.dat and read back from it
    /// the first time it is needed, so the history carries across starts.
    /// </summary>
    public class DlgStatistics : Form
    {
        private DataGridView StatisticsGrid;
        private QButton okButton;

        public DlgStatistics()
        {
            InitializeComponent();
            _Load(ref HomeServerTabExtender.s_statisticsDatatable);
            StatisticsGrid.DataSource = HomeServerTabExtender.s_statisticsDatatable;
        }

        public static void AddStatistic(ref DataTable table, string action, string machine)
        {
            // Loading first means a new row joins the saved history instead of starting a fresh
            // table.
            _Load(ref table);
            if (table == null)
            {
                table = new DataTable("Statistics");
                table.Columns.Add("Time", typeof(DateTime));
                table.Columns.Add("Action", typeof(string));
                table.Columns.Add("Machine", typeof(string));
            }
            table.Rows.Add(DateTime.Now, action, machine);
        }

        public static void SaveDataSource(string path, DataTable table)
        {
            // WriteSchema stores the column types with the rows, so ReadXml in _Load restores Time
            // as DateTime.
            table.WriteXml(path, XmlWriteMode.WriteSchema);
        }

        private static void _Load(ref DataTable table)
        {
            string path = Application.StartupPath + @"\aestatistics.dat";
            if (table == null && File.Exists(path))
            {
                table = new DataTable();
                table.ReadXml(path);
            }
        }

        private void InitializeComponent()
        {
            this.StatisticsGrid = new DataGridView();
            this.okButton = new QButton();
            this.SuspendLayout();
            this.StatisticsGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.StatisticsGrid.Location = new Point(12, 12);
            this.StatisticsGrid.Size = new Size(520, 300);
            this.StatisticsGrid.ReadOnly = true;
            this.StatisticsGrid.AllowUserToAddRows = false;
            this.StatisticsGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(457, 322);
            this.okButton.Size = new Size(75, 25);
            this.okButton.Text = "&OK";
            this.AcceptButton = this.okButton;
            this.CancelButton = this.okButton;
            this.BackColor = Color.AliceBlue;
            this.ClientSize = new Size(544, 355);
            this.Controls.Add(this.StatisticsGrid);
            this.Controls.Add(this.okButton);
            this.Name = "DlgStatistics";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Statistics";
            this.ResumeLayout(false);
        }
    }
}
