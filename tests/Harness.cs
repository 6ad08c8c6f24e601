/*
 * Prepares a clean run of the tab and undoes it afterwards. The constructor records, then deletes,
 * the TelraRen registry tree and the server's client key. It turns off the first-start dialog and
 * the update check, deletes the tab's files and fills the client list. A 100 ms WinForms timer
 * answers modal dialogs with the steps queued by Dialogs, recording each in Seen. Open loads the
 * tab through ConsoleWindow; Menu and ToolBar click its items, and Pump keeps the message loop
 * running while a test waits. Dispose stops both timers, disposes the forms and rewrites the
 * recorded registry values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ConsoleHost;
using Microsoft.HomeServer.Extensibility;
using Microsoft.Win32;

namespace HomeServerConsoleTab.AutoExit.Tests
{
    /// <summary>
    /// Opens the tab as the console does, on clients of its own, and puts back the registry values
    /// that it changes.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        public const string Key = @"SOFTWARE\TelraRen\AutoExit";
        public static readonly string Folder = Path.GetDirectoryName(typeof(ConsoleWindow).Assembly.Location);
        /// <summary>
        /// Where the tab keeps its files: the folder of the process that runs the tests.
        /// </summary>
        public static readonly string Data = Application.StartupPath;
        /// <summary>
        /// Both trees are recorded, then deleted in the constructor, deleted again in Dispose and
        /// rebuilt from m_Registry.
        /// </summary>
        static readonly string[] Saved = { @"SOFTWARE\TelraRen", WHSInfoIF.WHSInfo.ClientsKey };
        /// <summary>
        /// Entries are keyed "key path|value name" and hold the value and its kind. A "key path|"
        /// entry with null marks a key that existed, so Dispose recreates it even when it had no
        /// values.
        /// </summary>
        readonly List<KeyValuePair<string, Tuple<object, RegistryValueKind>>> m_Registry = new List<KeyValuePair<string, Tuple<object, RegistryValueKind>>>();
        public ConsoleWindow Window;
        public IConsoleTab Tab;
        public ListView List;
        public readonly List<string> Seen = new List<string>();
        /// <summary>
        /// One step is taken for each dialog handled; a dialog met when the queue is empty is
        /// closed.
        /// </summary>
        readonly Queue<Action<Form>> m_Steps = new Queue<Action<Form>>();
        readonly System.Windows.Forms.Timer m_Timer = new System.Windows.Forms.Timer { Interval = 100 };
        /// <summary>
        /// Together with m_Last, this skips the same form for 400 ms, since a posted step may not
        /// have closed it by the next 100 ms tick. After 400 ms a form still open is counted again
        /// and given the next step.
        /// </summary>
        readonly Stopwatch m_Handled = new Stopwatch();
        Form m_Last;

        /// <summary>
        /// clients: "name;description;IP address;online;MAC;OS major;OS minor" lines.
        /// </summary>
        public Harness(params string[] clients)
        {
            // Everything is recorded before anything is deleted; the other way round would lose
            // the values to restore.
            foreach (string path in Saved) Save(path);
            foreach (string path in Saved) Registry.LocalMachine.DeleteSubKeyTree(path, false);
            // The tab key is recreated with only these two values, so no dialog or network check
            // interrupts a test unless it turns them on.
            Set("ShowFirst20", 0);
            Set("CheckForUpdates", 0);
            DeleteFiles();
            m_Timer.Tick += Tick;
            m_Timer.Start();
            // With no lines given, DESKTOP is online with one MAC and LAPTOP is offline with OS
            // 6.1.
            FillClients(clients.Length > 0 ? clients : new[] { "DESKTOP;Living room;127.0.0.2;1;00:11:22:33:44:55;10;0", "LAPTOP;Upstairs;127.0.0.3;0;66:77:88:99:AA:BB;6;1" });
        }

        static void DeleteFiles()
        {
            foreach (string name in new[] { "autoexit.dat", "aestatistics.dat", "autoexit.log" }) File.Delete(Path.Combine(Data, name));
        }

        public static void Set(string name, int value)
        {
            Microsoft.HomeServer.HomeServerConsoleTab.AutoExit.Utility.WriteToRegistry(Key, name, value, RegistryValueKind.DWord);
        }

        public static void FillClients(params string[] clients)
        {
            // ConsoleWindow.FillClients takes a file path, so the lines go through a temporary
            // file.
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, clients);
            ConsoleWindow.FillClients(file);
            File.Delete(file);
        }

        /// <summary>
        /// The tab has no way to be closed; its 25 s refresh would go on filling a disposed list.
        /// </summary>
        void StopRefresh()
        {
            // Reads the tab's private System.Timers.Timer by reflection and disposes it; if the
            // field is renamed, GetValue on null throws here.
            if (Tab != null) ((System.Timers.Timer)Tab.GetType().GetField("m_RefreshTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Tab)).Dispose();
        }

        public Harness Open()
        {
            // Open may be called more than once in a test, so the previous tab's refresh is
            // stopped before a new tab is loaded.
            StopRefresh();
            // Single fails the test unless the folder yields exactly one tab.
            List<IConsoleTab> tabs = ConsoleWindow.LoadTabs(Folder, new ConsoleServices());
            Tab = tabs.Single();
            Window = new ConsoleWindow(tabs);
            Window.Show();
            List = Tab.TabControl.Controls.OfType<ListView>().Single();
            Pump(() => true, 200);
            return this;
        }

        public ListViewItem Row(string name)
        {
            // Single throws unless exactly one row shows that name.
            return List.Items.Cast<ListViewItem>().Single(item => item.Text == name);
        }

        public void ToolBar(string text)
        {
            Tab.TabControl.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();
        }

        /// <summary>
        /// Right-clicks the PC (none when machine is null) and clicks the menu item.
        /// </summary>
        public void Menu(string machine, string text)
        {
            // Selects only the rows named machine, so null clears the selection. PerformClick then
            // raises the item's Click without showing the menu.
            foreach (ListViewItem item in List.Items) item.Selected = item.Text == machine;
            List.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();
        }

        /// <summary>
        /// Each step acts on the next modal dialog that opens, in the dialog's own thread; a dialog
        /// that no step waits for is closed. Seen gets "caption: text" of each.
        /// </summary>
        public void Dialogs(params Action<Form>[] steps)
        {
            foreach (Action<Form> step in steps) m_Steps.Enqueue(step);
        }

        void Tick(object sender, EventArgs e)
        {
            // The last visible modal form in OpenForms, that is, the dialog opened most recently.
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (form == null || (form == m_Last && m_Handled.ElapsedMilliseconds < 400)) return;
            m_Last = form;
            m_Handled.Restart();
            // Reads the message box's private msgbox_text; forms without that field add only their
            // caption and ": ", such as "About: ".
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            Seen.Add(form.Text + ": " + (text == null ? "" : text.GetValue(form)));
            Action<Form> step = m_Steps.Count > 0 ? m_Steps.Dequeue() : f => f.Close();
            // The step is posted to the form rather than run inside Tick, so a click that opens a
            // further dialog runs later in the message loop instead of inside the timer. A failing
            // step is noted in Seen and closes the form, so it does not stay open.
            form.BeginInvoke((MethodInvoker)(() =>
            {
                try { step(form); }
                catch (Exception exc) { Seen.Add("step failed: " + exc.Message); form.Close(); }
            }));
        }

        public static Action<Form> Click(string button)
        {
            // Drops "&" mnemonics before comparing, so "&OK" matches "OK"; the first match is
            // clicked.
            return form => All(form).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
        }

        public static readonly Action<Form> Ok = Click("OK");

        public static IEnumerable<Control> All(Control parent)
        {
            // Every descendant, each control before its children; the parent itself is not
            // included.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        /// <summary>
        /// Runs the message loop until the condition holds; false after the time-out.
        /// </summary>
        public static bool Pump(Func<bool> until, int milliseconds = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is tested before the time-out, so a condition already true returns at
            // once without pumping.
            while (!until())
            {
                if (watch.ElapsedMilliseconds > milliseconds) return false;
                // Processes pending messages, including Harness's dialog timer; the 20 ms sleep
                // keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int fd, int fd2);
        [DllImport("libc")] static extern int creat(string path, int mode);
        [DllImport("libc")] static extern int close(int fd);

        /// <summary>
        /// What the native stand-ins and child processes print while action runs.
        /// </summary>
        public static string Stdout(Action action, Func<string, bool> until = null)
        {
            string file = Path.GetTempFileName();
            // dup keeps a copy of the current standard output, to put back at the end.
            int saved = dup(1), fd = creat(file, 420);
            // Points descriptor 1 at the file, so native code and child processes that inherit it
            // write there.
            dup2(fd, 1);
            close(fd);
            try
            {
                action();
                // With no until the condition holds at once; otherwise up to 5 s for the expected
                // text, after which the text is returned as it is.
                Pump(() => until == null || until(File.ReadAllText(file)));
            }
            finally
            {
                // In finally, so standard output comes back even when the action throws.
                dup2(saved, 1);
                close(saved);
            }
            string text = File.ReadAllText(file);
            File.Delete(file);
            return text;
        }

        void Save(string path)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                // A missing key records nothing, so Dispose deletes it and does not create it.
                if (key == null) return;
                foreach (string name in key.GetValueNames())
                    m_Registry.Add(new KeyValuePair<string, Tuple<object, RegistryValueKind>>(path + "|" + name, Tuple.Create(key.GetValue(name), key.GetValueKind(name))));
                // The key's marker comes before its subkeys are recorded, so Dispose recreates
                // parents first.
                m_Registry.Add(new KeyValuePair<string, Tuple<object, RegistryValueKind>>(path + "|", null));
                foreach (string sub in key.GetSubKeyNames()) Save(path + @"\" + sub);
            }
        }

        public void Dispose()
        {
            m_Timer.Stop();
            StopRefresh();
            DeleteFiles();
            // Copied with ToArray, since disposing a form removes it from OpenForms.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) form.Dispose();
            // Drops whatever the test wrote before rewriting the recorded values.
            foreach (string path in Saved) Registry.LocalMachine.DeleteSubKeyTree(path, false);
            foreach (var value in m_Registry)
            {
                // parts[0] is the key path and parts[1] the value name, empty for a marker or a
                // default value.
                string[] parts = value.Key.Split('|');
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(parts[0]))
                    if (value.Value != null) key.SetValue(parts[1], value.Value.Item1, value.Value.Item2);
            }
        }
    }
}
