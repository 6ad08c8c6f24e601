// Stand-in for the home server console: does the console's part for its tabs and no more. It fills
// the server's client list from clients.txt, loads HomeServerConsoleTab.*.dll from its own folder,
// creates each IConsoleTab with (width, height, services) and shows it with a Help button.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.HomeServer.Extensibility;
using Microsoft.Win32;
using WHSInfoIF;

namespace ConsoleHost
{
    public class ConsoleServices : IConsoleServices
    {
    }

    public class ConsoleWindow : Form
    {
        public const int TabWidth = 800;
        public const int TabHeight = 500;

        private readonly TabControl m_Tabs = new TabControl();
        private readonly List<IConsoleTab> m_ConsoleTabs;

        public ConsoleWindow(List<IConsoleTab> tabs)
        {
            m_ConsoleTabs = tabs;
            Text = "Home Server Console";
            ClientSize = new Size(TabWidth + 8, TabHeight + 60);
            m_Tabs.Dock = DockStyle.Fill;
            m_Tabs.ImageList = new ImageList();
            foreach (IConsoleTab tab in tabs)
            {
                TabPage page = new TabPage(tab.TabText.Replace("\n", " "));
                if (tab.TabImage != null)
                {
                    m_Tabs.ImageList.Images.Add(tab.TabImage);
                    page.ImageIndex = m_Tabs.ImageList.Images.Count - 1;
                }
                page.Controls.Add(tab.TabControl);
                m_Tabs.TabPages.Add(page);
            }
            Button help = new Button { Text = "Help", Dock = DockStyle.Bottom };
            help.Click += delegate { if (m_Tabs.SelectedIndex >= 0) m_ConsoleTabs[m_Tabs.SelectedIndex].GetHelp(); };
            Controls.Add(m_Tabs);
            Controls.Add(help);
        }

        /// <summary>
        /// Creates every IConsoleTab that the HomeServerConsoleTab.*.dll files in folder hold.
        /// </summary>
        public static List<IConsoleTab> LoadTabs(string folder, IConsoleServices services)
        {
            List<IConsoleTab> tabs = new List<IConsoleTab>();
            foreach (string file in Directory.GetFiles(folder, "HomeServerConsoleTab.*.dll"))
            {
                foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                {
                    if (typeof(IConsoleTab).IsAssignableFrom(type) && !type.IsAbstract)
                    {
                        tabs.Add((IConsoleTab)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                            null, new object[] { TabWidth, TabHeight, services }, null));
                    }
                }
            }
            return tabs;
        }

        /// <summary>
        /// Writes the server's client key anew from a clients file (see clients.txt).
        /// </summary>
        public static void FillClients(string clientsFile)
        {
            Registry.LocalMachine.DeleteSubKeyTree(WHSInfo.ClientsKey, false);
            int id = 0;
            foreach (string line in File.ReadAllLines(clientsFile))
            {
                string[] fields = line.Split(';');
                if (line.StartsWith("#") || fields.Length < 7) continue;
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(WHSInfo.ClientsKey + @"\" + id++))
                {
                    key.SetValue("MachineName", fields[0]);
                    key.SetValue("Description", fields[1]);
                    key.SetValue("IPAddress", fields[2]);
                    key.SetValue("IsOnline", int.Parse(fields[3]), RegistryValueKind.DWord);
                    key.SetValue("MacAddress", fields[4]);
                    key.SetValue("OSMajorNumber", int.Parse(fields[5]), RegistryValueKind.DWord);
                    key.SetValue("OSMinorNumber", int.Parse(fields[6]), RegistryValueKind.DWord);
                }
            }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            string folder = Path.GetDirectoryName(typeof(ConsoleWindow).Assembly.Location);
            FillClients(args.Length > 0 ? args[0] : Path.Combine(folder, "clients.txt"));
            Application.EnableVisualStyles();
            Application.Run(new ConsoleWindow(LoadTabs(folder, new ConsoleServices())));
        }
    }
}
