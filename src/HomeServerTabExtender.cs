/*
 * Builds a home server console tab that lists the server's client computers and lets the user shut
 * down, reboot, sleep, hibernate, log off, lock, message, remote-control or wake them. The
 * constructor assembles the panel, toolbar, context menu and list, copies the shutdown settings
 * into one shared m_ShutdownInfo record, and starts a 25-second refresh timer plus optional
 * background threads for a first-run dialog and an update check. Action handlers read the selected
 * row's columns (name, description, IP, status, MAC), fill m_ShutdownInfo and pass it to the
 * ShutdownEngine. Most handlers first re-check the machine's online state through _GetMachineInfo
 * and afterwards rebuild the list with _FillMachinesListView. Opening the context menu pauses the
 * refresh timer, and closing it resumes the timer.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.HomeServer.Controls;
using Microsoft.HomeServer.Extensibility;
using Microsoft.HomeServer.HomeServerConsoleTab.AutoExit.Properties;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using WHSInfoIF;
using System.Net.Sockets;
using System.Net;
using Microsoft.Win32; 
using System.Runtime.InteropServices; 

namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    /// <summary>
    /// The host console reads the members in the IConsoleTab region: the panel, its image, its
    /// text, the settings GUID and the help hook. Everything else in the class is private wiring
    /// behind that panel.
    /// </summary>
    class HomeServerTabExtender : IConsoleTab
    {
        /// <summary>
        /// Source name that every Utility.WriteToLog call in this class passes, so all of its log
        /// lines share one module tag.
        /// </summary>
        private const string module = "aeserver";
        /// <summary>
        /// Receives the process started by GetHelp or by the support button.
        /// </summary>
        private Process m_Process;        
        //
        // Size
        //
        int width;
        int height;

        //
        // Services
        //
        IConsoleServices m_ConsoleServices;

        //
        // Tab Control
        //
        Control m_TabControl;
        ConsoleToolBar m_ConsoleToolBar;
        /// <summary>
        /// Created as a field initializer because _CreateActionPopupMenu, the first call in the
        /// constructor, attaches its menu to this list before any columns exist.
        /// </summary>
        FancyListView m_MachinesListview = new FancyListView();
        /// <summary>
        /// Starting instance only: each run of _CreateActionPopupMenu disposes the current menu and
        /// builds a fresh one.
        /// </summary>
        RightClickMenu m_ContextMenu = new RightClickMenu();

        //
        // Shutdown variables
        //
        ShutdownInfo m_ShutdownInfo;
        /// <summary>
        /// Carries out every remote action. Each handler passes it the shared m_ShutdownInfo after
        /// overwriting the fields that action needs.
        /// </summary>
        ShutdownEngine shutdownEngine = new ShutdownEngine();
        /// <summary>
        /// Name of the home server, read from the registry in the constructor. The server's Remote
        /// Desktop button uses it as the target instead of a list row.
        /// </summary>
        string m_HomeServer;
        /// <summary>
        /// Rebuilds the machine list periodically. It is stopped while the context menu is open and
        /// restarted when the menu closes.
        /// </summary>
        System.Timers.Timer m_RefreshTimer;

        //
        // Context Menu ToolBar Items
        //
        ConsoleToolBarButton m_RefreshButton;
        ConsoleToolBarButton m_ShutdownServerButton;
        ConsoleToolBarButton m_RemoteDesktopServerButton;
        ConsoleToolBarButton m_SettingsButton;
        ConsoleToolBarButton m_StatisticsButton;
        ConsoleToolBarButton m_AboutButton;
        ConsoleToolBarButton m_HelpImproveButton;

        //
        // Data Table
        //
        public static DataTable s_statisticsDatatable;

        //
        // Context Menu Machine Items
        //
        RightClickMenuItem m_ShutdownMenuItem;
        RightClickMenuItem m_ShutdownAllMenuItem;
        RightClickMenuItem m_RebootMenuItem;
        RightClickMenuItem m_CancelShutDownMenuItem;
        RightClickMenuItem m_RemoteDesktopMenuItem;
        RightClickMenuItem m_NetSendMenuItem;
        RightClickMenuItem m_WakeOnLanMenuItem;
        RightClickMenuItem m_EditMacAddressMenuItem;
        RightClickMenuItem m_HibernateMenuItem; 
        RightClickMenuItem m_SleepMenuItem; 
        RightClickMenuItem m_LogOffItem;
        RightClickMenuItem m_LockWorkstationItem;

        //
        // Images
        //
        System.Windows.Forms.ImageList m_MachinesListviewImagelist;

        /// <summary>
        /// Builds the whole tab. If any step throws, the error and its stack trace are shown and
        /// the partly built panel is still what TabControl returns.
        /// </summary>
        public HomeServerTabExtender(int width, int height, IConsoleServices consoleServices)
        {
            this.width = width;
            this.height = height;
            this.m_ConsoleServices = consoleServices;

            // A plain panel sized to the host's width and height holds both the toolbar and the
            // list.
            this.m_TabControl = new System.Windows.Forms.Panel();
            this.m_TabControl.BackColor = CommonSettings.ConsoleBackgroundColor;
            this.m_TabControl.Width = this.width;
            this.m_TabControl.Height = this.height;

            try
            {
                // The order matters here. The toolbar must exist before _CreateMachinesListview
                // reads its height, and the image list must exist before the list takes it as
                // SmallImageList. The list is filled before it is added to the panel.
                _CreateActionPopupMenu();
                _CreateConsoleToolBar();
                _CreateMachinesListviewImagelist();
                _CreateMachinesListview();
                _FillMachinesListView();
                _CreateConsolePane();

                // Every action that targets a machine resets key to this same value before calling
                // the engine; net send sets its own value instead.
                m_ShutdownInfo.key = 0x2F6;
                m_ShutdownInfo.machine = string.Empty;
                m_ShutdownInfo.reserved = 0;
                m_ShutdownInfo.reserved2 = string.Empty;
                m_ShutdownInfo.macaddress = string.Empty;

                // The config file is loaded before the ShutdownSettings values are copied below.
                // The settings button repeats the same order after its dialog closes.
                ConfigFile.Load(Application.StartupPath + @"\autoexit.dat");

                // Flags are OR-ed together into one reason value. Every shutdown-type call from
                // this tab carries that combined reason.
                m_ShutdownInfo.reason = ShutdownReason.MajorApplication | ShutdownReason.MinorMaintenance | ShutdownReason.FlagPlanned;
                m_ShutdownInfo.warningmessage = ShutdownSettings.WarningMessage;
                m_ShutdownInfo.warningtime = ShutdownSettings.TimeOut;
                m_ShutdownInfo.useforce = ShutdownSettings.UseForce;

                //
                // Save HomeServer Name for later use
                //
                m_HomeServer = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows Home Server\Transport\Server", "LateThisMachineName", "SERVER");

                //
                // Create refresh timer
                //
                m_RefreshTimer = new System.Timers.Timer();
                // Each tick only calls _FillMachinesListView, which rebuilds the list from the
                // server's current client data.
                m_RefreshTimer.Elapsed += new System.Timers.ElapsedEventHandler(m_RefreshTimer_Elapsed);
                // Setting SynchronizingObject to the panel makes System.Timers.Timer marshal
                // Elapsed onto the panel's UI thread. The list can then be rebuilt without
                // cross-thread access.
                m_RefreshTimer.SynchronizingObject = m_TabControl;
                // 25000 ms means the list is rebuilt every 25 seconds while the timer runs.
                m_RefreshTimer.Interval = 25000;
                m_RefreshTimer.Start(); 

                // A missing value reads as 1, so the first-run dialog appears unless the value has
                // been set to something else.
                int showFirst20 = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit", "ShowFirst20", 1);
                if (showFirst20 == 1)
                {
                    // The dialog runs on its own thread, so the constructor returns without
                    // waiting for the user to close it.
                    Thread thread = new Thread(new ThreadStart(_FirstDialog));
                    thread.Start();
                }

                int checkForUpdates = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit", "CheckForUpdates", 1);
                if (checkForUpdates != 0)
                {
                    Thread thread = new Thread(new ThreadStart(_CheckForUpdates));
                    // FolderBrowserDialog, which _CheckForUpdates may open, requires a
                    // single-threaded apartment thread. Without this line it would fail on this
                    // background thread.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                }                
            }
            catch (Exception e)
            {
                // Shows the message and stack trace together, so setup failures stay visible to
                // the user instead of only going to the log.
                UIMessage.ShowErrorMessage(e.Message + "\n" + e.StackTrace);
            }
           
        }

        #region Events

        /// <summary>
        /// The timer's SynchronizingObject means this handler runs on the UI thread, the same
        /// thread as the button and menu handlers.
        /// </summary>
        void m_RefreshTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _FillMachinesListView();
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Shows the first-run dialog modally on the calling background thread. Any exception is
        /// swallowed, so a failure here never reaches the console.
        /// </summary>
        private void _FirstDialog()
        {
            try
            {
                using (DlgFirst dialog = new DlgFirst())
                {
                    dialog.ShowDialog();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Downloads the update description, applies its remote enable or disable switch, and shows
        /// the update dialog with the running assembly's version. Only when the user accepts does
        /// it ask for a folder and download into it. Any failure ends in one error message.
        /// </summary>
        private void _CheckForUpdates()
        {
            try
            {
                TelraRen.Live.UpdateManager mngr = new TelraRen.Live.UpdateManager();
                mngr.UpdateFileUrl = "http://updates.example/downloads/liveautoexitwhs.xml";
                // The file's Action field can turn future checks off ("DISABLE") or back on
                // ("ENABLE"). The match is exact and case-sensitive, and any other value leaves
                // the registry setting unchanged.
                TelraRen.Live.UpdateFile update = mngr.DownloadUpdateFile();
                //
                // Handle auto commands
                //
                if (update.Action.Equals(@"DISABLE"))
                    Utility.WriteToRegistry(@"SOFTWARE\TelraRen\AutoExit", @"CheckForUpdates", 0, RegistryValueKind.DWord);
                else if (update.Action.Equals(@"ENABLE"))
                    Utility.WriteToRegistry(@"SOFTWARE\TelraRen\AutoExit", @"CheckForUpdates", 1, RegistryValueKind.DWord);
                //
                // Show dialog
                //
                DialogResult result = mngr.ShowDialog(update, Assembly.GetExecutingAssembly().GetName().Version.ToString(), false);

                // Only an OK from the update dialog leads to the folder picker. Cancelling either
                // dialog downloads nothing.
                if (result == DialogResult.OK)
                {
                    FolderBrowserDialog dlg = new FolderBrowserDialog();
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        mngr.DownloadLocation = dlg.SelectedPath;
                        mngr.DownloadFile(update);
                    }
                }
            }
            catch (Exception exc)
            {
                UIMessage.ShowErrorMessage(String.Format("There was a problem checking for an update:{0}", exc.Message));
            }
        }

        /// <summary>
        /// Column order fixes the SubItems indexes that the handlers rely on: 0 name, 1
        /// description, 2 IP address, 3 "Online"/"Offline" text, 4 MAC address.
        /// </summary>
        private void _CreateMachinesListview()
        {
            m_MachinesListview.View = View.Details;
            m_MachinesListview.FullRowSelect = true;
            // Ascending sort places each added row by name, so row positions can change from one
            // refresh to the next.
            m_MachinesListview.Sorting = SortOrder.Ascending;
            m_MachinesListview.GridLines = false;
            m_MachinesListview.SmallImageList = m_MachinesListviewImagelist;

            ColumnHeader columnHeader = new ColumnHeader();
            columnHeader.Text = "Name";
            columnHeader.Name = "NameHeader";
            columnHeader.Width = 200;
            m_MachinesListview.Columns.Add(columnHeader);

            ColumnHeader columnHeaderDesc = new ColumnHeader();
            columnHeaderDesc.Text = "Description";
            columnHeaderDesc.Name = "DescriptionHeader";
            columnHeaderDesc.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
            columnHeaderDesc.Width = 200;
            m_MachinesListview.Columns.Add(columnHeaderDesc);

            ColumnHeader columnHeaderIp = new ColumnHeader();
            columnHeaderIp.Text = "IP Address";
            columnHeaderIp.Name = "IpAddressHeader";
            columnHeaderIp.Width = 200;
            m_MachinesListview.Columns.Add(columnHeaderIp);

            ColumnHeader columnHeaderStatus = new ColumnHeader();
            columnHeaderStatus.Text = "Online?";
            columnHeaderStatus.Name = "StatusHeader";
            columnHeaderStatus.Width = 200;
            m_MachinesListview.Columns.Add(columnHeaderStatus);

            ColumnHeader columnHeaderMac = new ColumnHeader();
            columnHeaderMac.Text = "MAC address";
            columnHeaderMac.Name = "MacAddressHeader";
            columnHeaderMac.Width = 200;
            m_MachinesListview.Columns.Add(columnHeaderMac);

            // The list takes the panel height minus the toolbar height, which is why the toolbar
            // must be created first.
            m_MachinesListview.Height = m_TabControl.Height - m_ConsoleToolBar.Height;
            m_MachinesListview.Width = m_TabControl.Width;
            m_MachinesListview.Dock = DockStyle.Top;
        }

        /// <summary>
        /// Clears and rebuilds every row from the server's client list while keeping a single
        /// selection by name. It is called by the timer, the refresh button and after most actions.
        /// Any exception is only logged as a message, and EndUpdate always runs.
        /// </summary>
        private void _FillMachinesListView()
        {
            try
            {
                m_MachinesListview.BeginUpdate();
                // Only a single selection is remembered, and only by its name. With zero or
                // several rows selected, nothing is reselected after the rebuild.
                string selected = m_MachinesListview.SelectedItems.Count == 1 ? m_MachinesListview.SelectedItems[0].Text : null;
                // Clearing replaces every ListViewItem object, so references to old items taken
                // before this call no longer belong to the list.
                m_MachinesListview.Items.Clear();
                WHSInfo info = new WHSInfo();
                foreach (IComputerInfo ci in info.GetClientComputerInfo())
                {
                    // Entries with a null or empty computer name are skipped entirely.
                    if (ci.ComputerName != null && ci.ComputerName.Length > 0)
                    {
                        ListViewItem lvItem = m_MachinesListview.Items.Add(ci.ComputerName);
                        // The SelectedItems check means only the first row matching the remembered
                        // name is reselected. A second entry with the same name stays unselected.
                        lvItem.Selected = ci.ComputerName == selected && m_MachinesListview.SelectedItems.Count == 0;

                        // Only an IsOnline value of exactly 1 counts as online. Any other value
                        // shows the offline image (index 1) and the "Offline" text.
                        if (ci.IsOnline == 1)
                        {
                            lvItem.ImageIndex = 0;
                        }
                        else
                        {
                            lvItem.ImageIndex = 1;
                        }

                        lvItem.SubItems.Add(ci.Description);
                        lvItem.SubItems.Add(ci.IPAddress);
                        lvItem.SubItems.Add((ci.IsOnline == 1 ? "Online" : "Offline"));

                        try
                        {
                            // A MAC address stored under the machine's own registry subkey
                            // (written by the Edit MAC address item) takes precedence. Only when
                            // that value is missing does the code ask WOL.GetMacAddress.
                            lvItem.SubItems.Add((string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TelraRen\AutoExit\" + ci.ComputerName, "MACAddress", null) ?? WOL.GetMacAddress(ci.ComputerName));
                        }
                        catch (Exception exc)
                        {
                            // On a lookup failure a fixed placeholder address fills column 4 so
                            // the row keeps all five columns, and the error is logged.
                            lvItem.SubItems.Add("00:00:00:00:00:00");
                            Utility.WriteToLog(LogType.LOG_ERROR, module, "_FillMachinesListView", "Error while retrieving Mac Address:" + exc.Message);
                        }
                    }
                }

                //
                // Set widths
                //
                foreach (ColumnHeader header in m_MachinesListview.Columns)
                {
                    // The name column keeps a fixed 200 pixels.
                    if (header.Name.Equals("NameHeader"))
                    {
                        header.Width = 200;
                    }
                    else
                    {
                        // A width of -2 tells WinForms to size the column to fit both its header
                        // and its contents.
                        header.Width = -2;
                    }
                }
            }
            catch (Exception e)
            {
                //
                // This catch is when the console is being closed while filling this form
                //
                Utility.WriteToLog(LogType.LOG_MESSAGE, module, "_FillMachinesListView", "An error occured while refreshing the list, probably because the console was closing,error:" + e.Message);
            }
            finally
            {
                // Runs in finally so painting resumes even when the rebuild throws partway
                // through.
                m_MachinesListview.EndUpdate();
            }
        }

        /// <summary>
        /// Reports true only when _GetMachineInfo sets online to 1. An unknown machine or a lookup
        /// failure leaves online at 0 and gives false.
        /// </summary>
        private bool _IsOnline(string machine)
        {
            uint major = 0;
            uint minor = 0;
            int online = 0;

            _GetMachineInfo(machine, out major, out minor, out online);

            if (online == 1) { return true; }
            return false;
        }

        /// <summary>
        /// Looks up a client by name, ignoring case, and returns its OS major and minor numbers and
        /// online flag. It returns false when no entry matches or the query throws. On a throw, the
        /// outputs keep whatever values had been set so far.
        /// </summary>
        private bool _GetMachineInfo(string machine, out uint major, out uint minor, out int online)
        {
            major = 0;
            minor = 0;
            online = 0;

            bool found;
            int firstonline;

            try
            {
                found = false;
                firstonline = 0;
                WHSInfo info = new WHSInfo();
                foreach (IComputerInfo ci in info.GetClientComputerInfo())
                {
                    // The match is case-insensitive, so "pc1" finds "PC1". A null machine name
                    // throws here, which the catch turns into a false return.
                    if (machine.Equals(ci.ComputerName, StringComparison.OrdinalIgnoreCase))
                    {
                        major = ci.OSMajorNumber;
                        minor = ci.OSMinorNumber;
                        online = ci.IsOnline;
                        //
                        // The same computer can be listed more than once
                        //
                        if (found == false)
                        {
                            found = true;
                            firstonline = online;
                        }
                        else
                        {
                            //
                            // There are multiple instances of the comupter present in the list
                            // so one being connected, the other not
                            // return the connected one
                            //
                            if (firstonline == 1 || online == 1)
                            {
                                // With duplicate entries, the first repeat that finds either entry
                                // online returns early as online. For example, entries offline
                                // then online, or online then offline, both give online = 1. If
                                // all duplicates are offline, the loop ends with the last entry's
                                // values.
                                online = 1;
                                return true;
                            }
                        }
                    }
                }

                // For a single match, or for duplicates that were all offline, the values from the
                // last matching entry stand.
                if (found) { return true; }
            }
            catch (Exception exc)
            {
                Utility.WriteToLog(LogType.LOG_ERROR, module, "_GetMachineInfo", String.Format("A problem occured while retrieving the machine info:{0}", exc.Message));
                return false;
            }
            return false;
        }

        /// <summary>
        /// Adds the list and the toolbar to the panel; the null check skips this if the panel was
        /// never created.
        /// </summary>
        private void _CreateConsolePane()
        {
            if (m_TabControl != null)
            {
                m_TabControl.Controls.Add(m_MachinesListview);
                m_TabControl.Controls.Add(m_ConsoleToolBar);
            }
        }

        /// <summary>
        /// Image order matters: _FillMachinesListView uses index 0 for online rows and index 1 for
        /// offline rows.
        /// </summary>
        private void _CreateMachinesListviewImagelist()
        {
            m_MachinesListviewImagelist = new System.Windows.Forms.ImageList();
            m_MachinesListviewImagelist.ImageSize = CommonSettings.ListViewImageSize;
            m_MachinesListviewImagelist.ColorDepth = ColorDepth.Depth32Bit;
            m_MachinesListviewImagelist.Images.Add(Resources.machine_enabled);
            m_MachinesListviewImagelist.Images.Add(Resources.machine_disabled);
        }

        /// <summary>
        /// The server's shutdown and Remote Desktop buttons share m_Action_Click with the context
        /// menu items. That handler tells them apart by comparing the sender with these fields.
        /// </summary>
        private void _CreateConsoleToolBar()
        {
            m_ConsoleToolBar = new ConsoleToolBar(m_TabControl);
            m_ConsoleToolBar.Name = "AEConsoleToolBar";

            _AddConsoleToolBarButton(ref m_RefreshButton, "Refresh", Resources.Refresh, new System.EventHandler(m_RefreshButton_Click));
            _AddConsoleToolBarButton(ref m_SettingsButton, "Settings", null, new System.EventHandler(m_SettingsButton_Click));
            _AddConsoleToolBarButton(ref m_StatisticsButton, "Statistics", null, new System.EventHandler(m_StatisticsButton_Click));
            _AddConsoleToolBarButton(ref m_ShutdownServerButton, "Shut Down Server", Resources.shutdown_whs, new System.EventHandler(m_Action_Click));
            _AddConsoleToolBarButton(ref m_RemoteDesktopServerButton, "Remote Desktop Server", Resources.remote_desktop, new System.EventHandler(m_Action_Click));
            _AddConsoleToolBarButton(ref m_AboutButton, "About", null, new System.EventHandler(m_AboutButton_Click));
            _AddConsoleToolBarButton(ref m_HelpImproveButton, "Support AutoExit", null, new System.EventHandler(m_HelpImproveButton_Click));
            ToolStripSeparator sep = new ToolStripSeparator();
            sep.Visible = false;
            m_ConsoleToolBar.Items.Add(sep);
        }

        /// <summary>
        /// The button is passed by ref so the field itself holds the created instance. The sender
        /// comparisons in m_Action_Click depend on that.
        /// </summary>
        private void _AddConsoleToolBarButton(ref ConsoleToolBarButton toolBarButton, string text, System.Drawing.Image image, EventHandler eventHandler)
        {
            toolBarButton = new ConsoleToolBarButton(text);
            toolBarButton.Visible = true;
            toolBarButton.Image = image;
            toolBarButton.Click += eventHandler;
            m_ConsoleToolBar.Items.Add(toolBarButton);
        }

        /// <summary>
        /// Disposes the previous menu and builds a new one with fresh items. The item fields are
        /// reassigned, so sender comparisons always use the items of the current menu.
        /// </summary>
        private void _CreateActionPopupMenu()
        {
            m_ContextMenu.Dispose();
            m_ContextMenu = new RightClickMenu();
            m_ContextMenu.Name = "AEActionPopupMenu";
            // The new menu must be reattached here, because the list would otherwise keep a
            // reference to the disposed one.
            m_MachinesListview.ContextMenuStrip = m_ContextMenu;
            m_ContextMenu.Opening += new System.ComponentModel.CancelEventHandler(m_ContextMenu_Opening);
            m_ContextMenu.Closed += new ToolStripDropDownClosedEventHandler(m_ContextMenu_Closed);

            _AddActionPopupMenuItem(ref m_ShutdownMenuItem, "ShutDownMenuItem", "Shut Down", Resources.Shutdown_16, new EventHandler(m_Action_Click));
            _AddActionPopupMenuItem(ref m_RebootMenuItem, "RebootMenuItem", "Reboot", Resources.Restart_16, new EventHandler(m_Action_Click));
            _AddActionPopupMenuItem(ref m_CancelShutDownMenuItem, "CancelShutDownMenuItem", "Cancel", Resources.Cancel_16, new EventHandler(m_Action_Click));
            _AddActionPopupMenuItem(ref m_WakeOnLanMenuItem, "WakeOnLanMenuItem", "Wake On Lan", Resources.remote_desktop, new EventHandler(m_WakeOnLanMenuItem_Click));
            _AddActionPopupMenuItem(ref m_RemoteDesktopMenuItem, "RemoteDesktopMenuItem", "Remote Desktop", Resources.remote_desktop, new EventHandler(m_Action_Click));
            _AddActionPopupMenuItem(ref m_NetSendMenuItem, "NetSendMenuItem", "Send message", Resources.NetSend_16, new EventHandler(m_NetSendMenuItem_Click));
            _AddActionPopupMenuItem(ref m_ShutdownAllMenuItem, "ShutDownMenuAllItem", "Shut Down All", Resources.shutdown___Vista, new EventHandler(m_ShutdownAllMenuItem_Click));
            _AddActionPopupMenuItem(ref m_SleepMenuItem, "SleepMenuItem", "Sleep", Resources.Shutdown_16, new EventHandler(m_Action_Click));
            _AddActionPopupMenuItem(ref m_HibernateMenuItem, "HibernateMenuItem", "Hibernate", Resources.Shutdown_16, new EventHandler(m_Action_Click));
            _AddActionPopupMenuItem(ref m_LogOffItem, "LogOffMenuItem", "Log off", Resources.Shutdown_16, new EventHandler(m_Action_Click));
            _AddActionPopupMenuItem(ref m_LockWorkstationItem, "LockWorkstationMenuItem", "Lock Workstation", Resources.Shutdown_16, new EventHandler(m_Action_Click));

            _AddActionPopupMenuItem(ref m_EditMacAddressMenuItem, "EditMacAddressMenuItem", "Edit MAC address", Resources.remote_desktop, new EventHandler(m_EditMacAddressMenuItem_Click));
        }

        /// <summary>
        /// Restarts the refresh that was paused when the menu opened.
        /// </summary>
        void m_ContextMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            m_RefreshTimer.Start();
        }

        /// <summary>
        /// Pausing the timer keeps the periodic rebuild from clearing the rows and the selection
        /// while the user is choosing an action for the selected row.
        /// </summary>
        void m_ContextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            m_RefreshTimer.Stop();
        }

        /// <summary>
        /// The item field is passed by ref for the same sender-comparison reason as the toolbar
        /// buttons. Items are added in call order, which is their order in the menu.
        /// </summary>
        private void _AddActionPopupMenuItem(ref RightClickMenuItem rmcMenu, string name, string text, Image image, EventHandler eventHandler)
        {
            rmcMenu = new RightClickMenuItem();
            rmcMenu.Visible = true;
            rmcMenu.Text = text;
            rmcMenu.Image = image;

            rmcMenu.Click += eventHandler;
            m_ContextMenu.Items.Add(rmcMenu);
        }
        #endregion
        #region IConsoleTab Members

        /// <summary>
        /// Opens the help file next to the application through the shell. It returns true even when
        /// starting the file fails; that failure is only shown with the path that was tried.
        /// </summary>
        public bool GetHelp()
        {
            string path = string.Empty;

            try
            {              
                path = System.IO.Path.Combine(Application.StartupPath, "aehelp.chm");
                m_Process = Process.Start(path);
            }
            catch (Exception exc)
            {
                UIMessage.ShowErrorMessage(String.Format("{0}, path '{1}'", exc.Message, path));
            }
            return true;
        }

        public Guid SettingsGuid
        {
            get { return new Guid("????????-B09B-417E-A3C9-CC6AC9F934FF"); }
        }

        public Control TabControl
        {
            get { return m_TabControl; }
        }

        /// <summary>
        /// Returns null after showing an error if the resource cannot be loaded.
        /// </summary>
        public Bitmap TabImage
        {
            get
            {
                Bitmap image = null;
                try
                {
                    image = Properties.Resources.autoexit;
                } 
                catch (System.Exception exc)
                {
                    UIMessage.ShowErrorMessage("Exception occured during loading of image:" + exc.Message);
                }
                return image;
            }
        }

        public string TabText
        {
            get { return "TelraRen\nAutoExit"; }
        }

        #endregion

        #region Events
        //
        // Toolbar
        //
        void m_RefreshButton_Click(object sender, EventArgs e)
        {
            // Rebuilds the list immediately and recreates the context menu as well, which also
            // resets every menu item field.
            _FillMachinesListView();
            _CreateActionPopupMenu();
        }

        /// <summary>
        /// The settings dialog is modal, so the config file is reloaded only after it closes. The
        /// settings are then copied into m_ShutdownInfo again so the next action uses the new
        /// values.
        /// </summary>
        void m_SettingsButton_Click(object sender, EventArgs e)
        {
            DlgSettings dialog = new DlgSettings();
            dialog.ShowDialog();
            dialog.Dispose();
            ConfigFile.Load(Application.StartupPath + @"\autoexit.dat");
            //
            // Reset values of the settings
            // refresh label
            //
            m_ShutdownInfo.reason = ShutdownReason.MajorApplication | ShutdownReason.MinorMaintenance | ShutdownReason.FlagPlanned;
            // The warning message is reset here because net send and Shut Down All overwrite it in
            // the shared record.
            m_ShutdownInfo.warningmessage = ShutdownSettings.WarningMessage;
            m_ShutdownInfo.warningtime = ShutdownSettings.TimeOut;
            m_ShutdownInfo.useforce = ShutdownSettings.UseForce;
        }

        /// <summary>
        /// UseShellExecute lets the shell open the URL in the default browser rather than trying to
        /// run it as a program.
        /// </summary>
        void m_HelpImproveButton_Click(object sender, EventArgs e)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.UseShellExecute = true;
                info.FileName = Globals.DonateUrl;
                m_Process = Process.Start(info);
            }
            catch (Exception exc)
            {
                UIMessage.ShowErrorMessage(String.Format("There was a problem loading the web browser:{0}", exc.Message));
            }
        }

        void m_StatisticsButton_Click(object sender, EventArgs e)
        {
            // The statistics and about dialogs are modal and are disposed once closed.
            DlgStatistics dialog = new DlgStatistics();
            dialog.ShowDialog();
            dialog.Dispose();
        }

        void m_AboutButton_Click(object sender, EventArgs e)
        {
            DlgAbout dialog = new DlgAbout();
            dialog.ShowDialog();
            dialog.Dispose();
        }
        //
        // Popupmenu items
        //
        void m_Action_Click(object sender, EventArgs e)
        {
            // One handler serves two toolbar buttons and eight menu items, and branches on the
            // sender. Any exception is shown to the user, and the finally block restores the
            // cursor and rebuilds the list on every path, including early returns.
            try
            {
                int result = 0;
                uint major;
                uint minor;
                int online;
                bool useclients = false;
                
                // A missing value reads as 1, so useclients is true unless the registry sets
                // UseClient to 0. The flag is passed to every engine call that accepts it.
                int useclient = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit", "UseClient", 1);
                //
                // UseClient on by default!
                //
                if (useclient != 0)
                {
                    Utility.WriteToLog(LogType.LOG_MESSAGE, module, "Action", "UseClient=true");
                    useclients = true;
                }
                else
                {
                    Utility.WriteToLog(LogType.LOG_MESSAGE, module, "Action", "UseClient=false");
                }

                //
                // The server itself
                if (sender == m_ShutdownServerButton)
                {
                    try
                    {
                        // Shown non-modally, so this handler continues at once into the finally
                        // block's list rebuild.
                        ShutdownDialog shutdownDialog = new ShutdownDialog();
                        shutdownDialog.Show();
                    }
                    catch (Exception exc)
                    {
                        Utility.WriteToLog(LogType.LOG_ERROR, module, "Action", String.Format("Exception while trying to show the shutdown dialog:{0}", exc.Message));
                    }
                }
                else if (sender == m_RemoteDesktopServerButton)
                {
                    try
                    {
                        // Remote Desktop to the server needs no list selection and no online
                        // check. It targets the name read from the registry in the constructor.
                        m_ShutdownInfo.key = 0x2F6;
                        m_ShutdownInfo.machine = m_HomeServer;
                        shutdownEngine.RemoteDesktop(m_ShutdownInfo);
                    }
                    catch (Exception exc)
                    {
                        UIMessage.ShowErrorMessage(exc.Message);
                    }
                }
                else
                {
                    //
                    // Other computers from Windows Home Server
                    //
                    if (m_MachinesListview.SelectedItems.Count == 1)
                    {
                        // The server is queried again rather than trusting the row's status text,
                        // because that text can be up to one refresh interval old.
                        _GetMachineInfo(m_MachinesListview.SelectedItems[0].SubItems[0].Text, out major, out minor, out online);
                        // The list is rebuilt only when the displayed status disagrees with the
                        // fresh query. Because one selected row is remembered by name, the
                        // selection survives that rebuild.
                        if ((m_MachinesListview.SelectedItems[0].SubItems[3].Text.Equals("Online") && online == 0) ||
                            (m_MachinesListview.SelectedItems[0].SubItems[3].Text.Equals("Offline") && online == 1))
                        {
                            //
                            // Refreshing because the state of the machine has changed
                            //
                            _FillMachinesListView();
                        }

                        // The decision uses the fresh query result, not the row text, so an action
                        // is blocked only when the server reports the machine as offline.
                        if (online == 1)
                        {
                            Cursor.Current = Cursors.WaitCursor;
                            m_ShutdownInfo.key = 0x2F6;
                            m_ShutdownInfo.warningmessage = ShutdownSettings.WarningMessage;
                            // Machine actions address the client by its IP address column (index
                            // 2), not by its name.
                            m_ShutdownInfo.machine = m_MachinesListview.SelectedItems[0].SubItems[2].Text;
                            if (m_ShutdownInfo.machine == null)
                            {
                                UIMessage.ShowWarningMessage("Please select a machine first!");
                                return;
                            }

                            Utility.WriteToLog(LogType.LOG_MESSAGE, module, "", "");
                            Utility.WriteToLog(LogType.LOG_MESSAGE, module, "Action", "Start...");

                            // A sender that matches none of these branches leaves result at 0.
                            // Remote Desktop also sets 0, because that engine call returns
                            // nothing.
                            if (sender == m_RebootMenuItem)
                            {
                                result = shutdownEngine.Reboot(m_ShutdownInfo, m_ShutdownInfo.useforce, useclients);
                            }
                            else if (sender == m_ShutdownMenuItem)
                            {
                                result = shutdownEngine.ShutDown(m_ShutdownInfo, m_ShutdownInfo.useforce, useclients);
                            }
                            else if (sender == m_CancelShutDownMenuItem)
                            {
                                result = shutdownEngine.CancelShutdown(m_ShutdownInfo, useclients);
                            }
                            else if (sender == m_RemoteDesktopMenuItem)
                            {
                                shutdownEngine.RemoteDesktop(m_ShutdownInfo);
                                result = 0;
                            }
                            else if (sender == m_SleepMenuItem)
                            {
                                result = shutdownEngine.Sleepaction(m_ShutdownInfo, m_ShutdownInfo.useforce, useclients);
                            }
                            else if (sender == m_HibernateMenuItem)
                            {
                                result = shutdownEngine.Hibernateaction(m_ShutdownInfo, m_ShutdownInfo.useforce, useclients);
                            }
                            else if (sender == m_LogOffItem)
                            {
                                result = shutdownEngine.Logoffaction(m_ShutdownInfo, m_ShutdownInfo.useforce, useclients);
                            }
                            else if (sender == m_LockWorkstationItem)
                            {
                                result = shutdownEngine.LockWorkstationaction(m_ShutdownInfo, useclients);
                            }

                            // The result code is logged first and then handed to
                            // UIMessage.ShowErrorMessage with a generic caption.
                            Utility.WriteToLog(LogType.LOG_MESSAGE, module, "Action", String.Format("END result:{0}", result));
                            UIMessage.ShowErrorMessage("An error occured", result);
                        }
                        else
                        {
                            UIMessage.ShowWarningMessage("The machine is 'Offline', can't continue!");
                        }
                    }
                    else
                    {
                        UIMessage.ShowWarningMessage("Please select a machine first!");
                    }
                }
            }
            catch (Exception exe)
            {
                UIMessage.ShowErrorMessage(exe.Message);
            }
            finally
            {
                // The cursor is reset because the wait cursor set above would otherwise remain
                // after the action.
                Cursor.Current = Cursors.Arrow;
                _FillMachinesListView();
            }
        }

        /// <summary>
        /// Shuts down every listed online client except the computer running this console, one
        /// after another on the UI thread. Only exceptions are logged; per-machine results go to
        /// UIMessage.ShowErrorMessage.
        /// </summary>
        void m_ShutdownAllMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                bool useclients = false;
                
                int useclient = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit", "UseClient", 1);

                if (useclient != 0)
                {
                    Utility.WriteToLog(LogType.LOG_MESSAGE, module, "ShutdownAllMenuItem", "UseClient=true");
                    useclients = true;
                }
                else
                {
                    Utility.WriteToLog(LogType.LOG_MESSAGE, module, "ShutdownAllMenuItem", "UseClient=false");
                }

                Cursor.Current = Cursors.WaitCursor;
                for (int i = 0; i < m_MachinesListview.Items.Count; i++)
                {
                    // The row name is compared case-sensitively with the local machine name.
                    // _IsOnline queries the server again for each row, so stale status text does
                    // not decide which machines are targeted.
                    if (!m_MachinesListview.Items[i].SubItems[0].Text.Equals(Environment.MachineName) &&
                        _IsOnline(m_MachinesListview.Items[i].SubItems[0].Text))
                    {
                        m_ShutdownInfo.key = 0x2F6;
                        m_ShutdownInfo.machine = m_MachinesListview.Items[i].SubItems[2].Text;
                        // The suffix is appended to the configured message each time, without
                        // changing the stored setting.
                        m_ShutdownInfo.warningmessage = ShutdownSettings.WarningMessage + " (shutting down)";
                        // Each targeted machine is followed by a 3-second sleep on the UI thread.
                        // With four online clients, the console is unresponsive for at least 12
                        // seconds plus the engine calls.
                        int result = shutdownEngine.ShutDown(m_ShutdownInfo, m_ShutdownInfo.useforce, useclients);
                        //
                        // Wait 3 seconds
                        // 
                        System.Threading.Thread.Sleep(3000);
                        UIMessage.ShowErrorMessage("An error occured during the shutdown all", result);
                    }
                }
            }
            catch (Exception exc)
            {
                Utility.WriteToLog(LogType.LOG_ERROR, module, "ShutdownAllMenuItem", String.Format("A problem while clicking shutdown all:{0}", exc.Message));
                UIMessage.ShowErrorMessage(exc.Message);
            }
        }


        /// <summary>
        /// Wake on LAN is sent only for a single selected row that shows "Offline", using the MAC
        /// address from column 4. The list is rebuilt afterwards whatever the outcome.
        /// </summary>
        void m_WakeOnLanMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_MachinesListview.SelectedItems.Count == 1)
                {
                    uint major;
                    uint minor;
                    int online;

                    _GetMachineInfo(m_MachinesListview.SelectedItems[0].SubItems[0].Text, out major, out minor, out online);
                    if ((m_MachinesListview.SelectedItems[0].SubItems[3].Text.Equals("Online") && online == 0) ||
                        (m_MachinesListview.SelectedItems[0].SubItems[3].Text.Equals("Offline") && online == 1))
                    {
                        //
                        // Refreshing because the state of the machine has changed
                        //
                        _FillMachinesListView();
                    }

                    // Unlike m_Action_Click, this check reads the row text. That text was just
                    // corrected by the rebuild above if the fresh query disagreed with it.
                    if (m_MachinesListview.SelectedItems[0].SubItems[3].Text.Equals("Offline"))
                    {
                        // Only macaddress is set. The other fields of m_ShutdownInfo keep the
                        // values left by earlier actions.
                        m_ShutdownInfo.macaddress = m_MachinesListview.SelectedItems[0].SubItems[4].Text;
                        shutdownEngine.WakeOnLan(m_ShutdownInfo);
                    }
                    else
                    {
                        UIMessage.ShowWarningMessage("The machine is 'Online', can't continue!");
                    }
                }
                else
                {
                    UIMessage.ShowWarningMessage("Please select a machine first!");
                }
            }
            catch (ArgumentException arg)
            {
                Utility.WriteToLog(LogType.LOG_ERROR, module, "WakeOnLanMenuItemClick", String.Format("An argument problem while clicking wol:{0}", arg.Message));
                UIMessage.ShowErrorMessage(arg.Message);
            }
            catch (SocketException soc)
            {
                Utility.WriteToLog(LogType.LOG_ERROR, module, "WakeOnLanMenuItemClick", String.Format("A socket problem while clicking wol:{0}", soc.Message));
                // Socket failures add the socket error code to the message.
                UIMessage.ShowErrorMessage("Problem while sending data:" + soc.Message + "\rErrorCode" + soc.ErrorCode.ToString());
            }
            catch (Exception exc)
            {
                Utility.WriteToLog(LogType.LOG_ERROR, module, "WakeOnLanMenuItemClick", String.Format("A problem while clicking wol:{0}", exc.Message));
                UIMessage.ShowErrorMessage(exc.Message);
            }

            // Runs after both success and failure so the status column reflects any change.
            _FillMachinesListView();
        }

        /// <summary>
        /// Asks for a message text and sends it to the selected online client. With UseClient on,
        /// the message goes through the client path; otherwise the engine's own send is used, with
        /// extra checks and result reporting.
        /// </summary>
        void m_NetSendMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_MachinesListview.SelectedItems.Count == 1)
                {
                    // The online check uses only the row text, without querying the server first.
                    if (m_MachinesListview.SelectedItems[0].SubItems[3].Text.Equals("Online"))
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        m_ShutdownInfo.machine = m_MachinesListview.SelectedItems[0].SubItems[2].Text;
                        if (m_ShutdownInfo.machine == null)
                        {
                            UIMessage.ShowWarningMessage("Please select a machine first!");
                            return;
                        }

                        // Cancelling the input dialog returns without sending. The finally block
                        // still restores the cursor.
                        DlgInput input = new DlgInput();
                        try
                        {
                            input.Mode = InputMode.Normal;
                            if (input.ShowDialog() == DialogResult.OK)
                            {
                                // The typed message replaces warningmessage in the shared record;
                                // later shutdown actions reset it before use.
                                m_ShutdownInfo.warningmessage = input.Message;
                            }
                            else
                            {
                                input.Dispose();
                                return;
                            }
                        }
                        finally
                        {
                            input.Dispose();
                        }

                        bool useclients = false;
                        int useclient = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit", "UseClient", 1);

                        if (useclient != 0)
                        {
                            Utility.WriteToLog(LogType.LOG_MESSAGE, module, "NetSendMenuItem", "UseClient=true");
                            useclients = true;
                        }
                        else
                        {
                            Utility.WriteToLog(LogType.LOG_MESSAGE, module, "NetSendMenuItem", "UseClient=false");
                        }

                        uint major;
                        uint minor;
                        int online;

                        // Only the OS major number from this lookup is used, and only on the
                        // non-client path below.
                        _GetMachineInfo(m_MachinesListview.SelectedItems[0].SubItems[0].Text, out major, out minor, out online);

                        // This handler uses its own key value instead of the one the other actions
                        // set.
                        m_ShutdownInfo.key = 0x0349;
                        if (useclients)
                        {
                            // On the client path the engine's result is not checked and no result
                            // message is shown.
                            shutdownEngine.SendMessage(m_ShutdownInfo, true);
                        }
                        else
                        {
                            // On the non-client path, a client whose OS major number is 6 is
                            // refused with a warning before any send is tried.
                            if (major == 6)
                            {
                                UIMessage.ShowWarningMessage("This version of Windows doesn't support this feature!");
                                return;
                            }

                            int result = shutdownEngine.SendMessage(m_ShutdownInfo, useclients);

                            // Result 2273 gets the hint about the messenger service. Any other
                            // result gets the generic hint, and both are passed through
                            // ShowErrorMessage with the code.
                            if (result == 2273)
                            {
                                UIMessage.ShowErrorMessage("An error occured while sending message (The messenger service is probably not running, check the help on how to enable it)\r", result);
                            }
                            else
                            {
                                UIMessage.ShowErrorMessage("An error occured while sending message (Check the help or the online faq for solutions)\r", result);
                            }
                        }
                    }
                    else
                    {
                        UIMessage.ShowWarningMessage("The machine is 'Offline', can't continue!");
                    }
                }
                else
                {
                    UIMessage.ShowWarningMessage("Please select a machine first!");
                }
            }
            catch (Exception exe)
            {
                UIMessage.ShowErrorMessage(exe.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Lets the user set or clear a stored MAC address for the selected machine, under a
        /// per-machine registry subkey. That stored value takes precedence over the looked-up
        /// address when the list is filled.
        /// </summary>
        void m_EditMacAddressMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_MachinesListview.SelectedItems.Count < 1)
                {
                    UIMessage.ShowWarningMessage("Please select a machine first!");
                    return;
                }

                string machinename = m_MachinesListview.SelectedItems[0].SubItems[0].Text;
                DlgInput input = new DlgInput();
                try
                {
                    // The dialog is prefilled with the address currently shown in column 4,
                    // whether it came from the registry, the lookup or the placeholder.
                    input.MacAddress = m_MachinesListview.SelectedItems[0].SubItems[4].Text;
                    input.Mode = InputMode.Mac;
                    if (input.ShowDialog() == DialogResult.OK)
                    {
                        string path = @"SOFTWARE\TelraRen\AutoExit\" + machinename;
                        // A non-empty entry is written as a string value. An empty entry deletes
                        // the machine's whole subkey instead, and if that subkey does not exist,
                        // DeleteSubKey throws and the catch below shows the error.
                        if (input.MacAddress.Length > 0)
                        {
                            //
                            // Write or Add...
                            //
                            Utility.WriteToRegistry(path, "MACAddress", input.MacAddress, RegistryValueKind.String);
                        }
                        else
                        {
                            //
                            // Remove... old address was probably wrong
                            // no sense to keep that one in the registry
                            //
                            Registry.LocalMachine.DeleteSubKey(path);
                        }
                    }
                    else
                    {
                        if (input != null) input.Dispose();
                        return;
                    }
                }
                finally
                {
                    if (input != null) input.Dispose();
                    // The list is rebuilt in finally, so column 4 shows the stored or looked-up
                    // address after OK, after cancel and after a failed write.
                    _FillMachinesListView();
                }
            }
            catch (Exception exc)
            {
                UIMessage.ShowErrorMessage(exc.Message);
            }
        }
        #endregion
    }
}
