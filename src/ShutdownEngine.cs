/*
 * Carries out power and session actions for a chosen machine: shut down, reboot, cancel, sleep,
 * hibernate, log off, lock, send a message, wake on LAN and open a remote desktop session. Each
 * public action first adds a row to the shared statistics table and saves it. It then maps its
 * force flag to a ShutdownMethod value. If remote is false, it either calls the native
 * AESystemCall or shows a warning. If remote is true, it passes the value to _SendAction.
 * _SendAction makes a new engine per request, connects it through _Connect and sets the fields
 * that tcpSender_OnConnect later turns into one separator-joined text line; the first reply makes
 * tcpSender_OnReceived disconnect.
 */
using System.Windows.Forms;
using System.Net.NetworkInformation;

using System;
using System.Drawing.Design;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Diagnostics;


namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    public class ShutdownEngine
    {
        // A name of the module to identify and position the log entry
        private const string module = "aeserver";

        /// <summary>
        /// Set only by _Connect. The send handler reads DataSent from it, the receive handler reads
        /// DataReceived, and _Disconnect closes it.
        /// </summary>
        private AESender tcpSender;

        /// <summary>
        /// Decides which of the two wire formats tcpSender_OnConnect builds: Message when the
        /// method is SENDMESSAGE, Action for every other method.
        /// </summary>
        private MessageType m_messageType;
        private ShutdownInfo m_ShutdownInfo;
        private ShutdownMethod m_ShutdownMethod;

        /// <summary>
        /// Returns without connecting after showing a warning when the address or port is rejected,
        /// and throws nothing for these cases. The caller therefore cannot tell a rejected target
        /// from a started connection.
        /// </summary>
        void _Connect(string ipAddress, int port)
        {
            Utility.WriteToLog(LogType.DEBUG, module, "Connect", string.Format("Try to connect to {0} on port {1}.", ipAddress, port));
            IPAddress address;

            // IPAddress.TryParse accepts only a literal IPv4 or IPv6 address. A host name such as
            // "server1" in shutdownInfo.machine fails here and is never resolved.
            if (!IPAddress.TryParse(ipAddress, out address))
            {
                UIMessage.ShowWarningMessage("IP invalid!");
                return;
            }

            Utility.WriteToLog(LogType.DEBUG, module, "Connect", "IP ok");


            // Only ports 1 to 65535 pass. For example, 0, a negative value or 65536 read from the
            // registry is rejected.
            if (port <= 0 || port >= 65536)
            {
                UIMessage.ShowWarningMessage("Port invalid!");
                return;
            }

            Utility.WriteToLog(LogType.DEBUG, module, "Connect", "Port ok");


            // Each request has an engine of its own (see _SendAction), so its sender in tcpSender is
            // replaced by no other request, and the handlers below read the field.
            tcpSender = new AESender(ipAddress, port);
            // All handlers are attached before Connect is called, so any event the sender raises
            // once connecting starts reaches this instance.
            tcpSender.OnConnect +=new AESender.ConnectionDelegate(tcpSender_OnConnect);
            tcpSender.OnDisconnect +=new AESender.ConnectionDelegate(tcpSender_OnDisconnect);
            tcpSender.OnError +=new AESender.ErrorDelegate(tcpSender_OnError);
            tcpSender.OnReceived +=new AESender.ConnectionDelegate(tcpSender_OnReceived);
            tcpSender.OnSent +=new AESender.ConnectionDelegate(tcpSender_OnSend);

            Utility.WriteToLog(LogType.DEBUG, module, "Connect", "Now connect...");


            if (tcpSender == null)
            {
                Utility.WriteToLog(LogType.DEBUG, module, "Connect", "The tcpsender==null!!!");
                return;
            }


            tcpSender.Connect();
        }



        /// <summary>
        /// Any exception from Disconnect is logged as an error and not rethrown, so a failed close
        /// never reaches the receive handler that calls this.
        /// </summary>
        void _Disconnect()
        {
            try
            {
                tcpSender.Disconnect();
            }
            catch(Exception ex)
            {
                Utility.WriteToLog(LogType.ERROR, module, "Disconnect", ex.Message);
            }
        }



        /// <summary>
        /// Returns 0 once _Connect has returned, including when _Connect rejected the address or
        /// port. Returns 998 only if an exception escapes. The result therefore says nothing about
        /// whether the data reached the client.
        /// </summary>
        int _SendAction(ShutdownMethod shutdownMethod, ShutdownInfo shutdownInfo, int port)
        {
            try
            {
                // Each request gets an engine of its own, so that a request started while another
                // waits to be sent neither changes what the other sends nor takes its sender.
                ShutdownEngine request = new ShutdownEngine();

                // The message type is chosen before connecting, because the connect handler
                // branches on it.
                request.m_messageType = MessageType.Action;
                if (shutdownMethod == ShutdownMethod.SENDMESSAGE)
                {
                    request.m_messageType = MessageType.Message;
                }


                Utility.WriteToLog(LogType.DEBUG, module, "SendAction", string.Format("Try to connect to machine {0} on port {1}", shutdownInfo.machine, port));
                // Called on the new engine, not on this one, so the handlers that run for this
                // connection read the request's own fields and sender.
                request._Connect(shutdownInfo.machine, port);


                // tcpSender_OnConnect reads these two fields when it builds the action, so they
                // describe the request in progress: one set per request.
                request.m_ShutdownInfo = shutdownInfo;
                request.m_ShutdownMethod = shutdownMethod;
                return 0;
            }
            catch(Exception ex)
            {
                Utility.WriteToLog(LogType.ERROR, module, "SendAction", ex.Message);
                return 998;
            }
        }



        /// <summary>
        /// Runs when the sender reports a connection and sends exactly one line. If the message
        /// type is neither Action nor Message, nothing is sent. Any exception, such as a null
        /// ShutdownInfo or warning message, is logged and swallowed, so the connection stays open
        /// with nothing sent.
        /// </summary>
        void tcpSender_OnConnect(Socket socket)
        {
            try
            {
                // Blocks the thread that raised the connect event for one second before any field
                // is read or any data is sent.
                Thread.Sleep(1000);
                Utility.WriteToLog(LogType.DEBUG, module, "OnConnect", "Connected");


                if (m_messageType == MessageType.Action)
                {
                Utility.WriteToLog(LogType.DEBUG, module, "OnConnect", "MessageType.Action");


                AEMessage aeMessage = new AEMessage();

                aeMessage.Version = AEProtocol.Version;
                // The numeric value of the ShutdownMethod member is what goes on the wire, so
                // renumbering or reordering that enum changes what the client receives.
                aeMessage.ShutdownType = (int)m_ShutdownMethod;
                // Every separator is removed from the text, so the receiver sees the same number
                // of fields whatever the user typed. For example, a warning that contains the
                // separator twice loses both occurrences.
                aeMessage.MessageText = m_ShutdownInfo.warningmessage.Replace(AEProtocol.Sep, "");
                aeMessage.MessageTimeout = m_ShutdownInfo.warningtime;
                aeMessage.ReasonCode = 80040001;
                aeMessage.ReasonText = m_ShutdownInfo.warningmessage;
                aeMessage.UserName = "username";
                aeMessage.UserPassword = "password";
                aeMessage.ExtraData = 0;
                aeMessage.ExtraData2 = string.Empty;


                //  Send data...
                Utility.WriteToLog(LogType.DEBUG, module, "OnConnect", "Send data");


                // {0} is the separator and {1} to {12} are the fields. Writing S for
                // AEProtocol.Sep, the line is Act S Version S ShutdownType S MessageText S
                // MessageTimeout S ReasonCode S ReasonText S UserName S UserPassword S ExtraData S
                // ExtraData2 S Eot. That is 12 fields joined by 11 separators, with a separator
                // before Eot.
                this.tcpSender.SendData(string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}{0}{8}{0}{9}{0}{10}{0}{11}{0}{12}", AEProtocol.Sep, AEProtocol.Act, aeMessage.Version, aeMessage.ShutdownType, aeMessage.MessageText, aeMessage.MessageTimeout, aeMessage.ReasonCode, aeMessage.ReasonText, aeMessage.UserName, aeMessage.UserPassword, aeMessage.ExtraData, aeMessage.ExtraData2, AEProtocol.Eot));

                Utility.WriteToLog(LogType.DEBUG, module, "OnConnect", "Finished sending data");
            }
            else if (m_messageType == MessageType.Message)
            {
                Utility.WriteToLog(LogType.DEBUG, module, "OnConnect", "MessageType.Message");


                //  Send data...
                Utility.WriteToLog(LogType.DEBUG, module, "OnConnect", "Send data");
                // A shorter format of seven fields joined by six separators: Msg, Version, the
                // SENDMESSAGE value, the stripped text, then the fixed strings "10" and "0", and
                // Eot. No AEMessage is built on this path.
                this.tcpSender.SendData(string.Format("{1}{0}{2}{0}{3}{0}{4}{0}{5}{0}{6}{0}{7}", AEProtocol.Sep, AEProtocol.Msg, AEProtocol.Version, (int)ShutdownMethod.SENDMESSAGE, m_ShutdownInfo.warningmessage.Replace(AEProtocol.Sep, string.Empty), "10", "0", AEProtocol.Eot));

                Utility.WriteToLog(LogType.DEBUG, module, "OnConnect", "Finished sending data");
            }

            }
            catch (Exception ex)
            {
                Utility.WriteToLog(LogType.ERROR, module, "OnConnect", ex.Message);
            }
        }


        void tcpSender_OnDisconnect(Socket socket)
        {
            Utility.WriteToLog(LogType.DEBUG, module, "OnDisconnect", "Disconnected");
        }

        void tcpSender_OnError(string errorMessage, Socket socket, int errorCode)
        {
            Utility.WriteToLog(LogType.ERROR, module, "OnError", string.Format("Error occured:{0} ({1})", errorMessage, errorCode));
        }

        /// <summary>
        /// Logs the reply and then closes the connection, so a single reply ends the exchange for
        /// this request.
        /// </summary>
        void tcpSender_OnReceived(Socket socket)
        {
            Utility.WriteToLog(LogType.DEBUG, module, "OnReceived", string.Format("Received:{0}", tcpSender.DataReceived));

            _Disconnect();
        }

        void tcpSender_OnSend(Socket socket)
        {
            Utility.WriteToLog(LogType.DEBUG, module, "OnSend", string.Format("Sent:{0}", tcpSender.DataSent));
        }


        /// <summary>
        /// Writes the static table that every action appends to into aestatistics.dat in the
        /// application's startup folder. Each action calls this right after adding its row, so the
        /// file is rewritten once per action.
        /// </summary>
        public void SaveStatistics()
        {
            DlgStatistics.SaveDataSource(Application.StartupPath + @"\aestatistics.dat", HomeServerTabExtender.s_statisticsDatatable);
        }


        /// <summary>
        /// Replaces any warning text with the configured warning message plus a "(shutting down)"
        /// suffix. The force flag picks SHUTDOWNFORCE or SHUTDOWN. The remote flag picks the TCP
        /// path, which returns 0 or 998, or the native call, which returns whatever AESystemCall
        /// returns.
        /// </summary>
        public int ShutDown(ShutdownInfo shutdownInfo, bool force, bool remote)
        {
            shutdownInfo.warningmessage = ShutdownSettings.WarningMessage + " (shutting down)";

            // Reads the "Port" value, falling back to AEProtocol.Port. This happens before the
            // branch even though only the remote path uses it.
            int aePort = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit",
                   "Port", AEProtocol.Port);

            

            if (force)
            {
                // The statistic is recorded and saved before the action is tried, so it appears
                // even when the action then fails.
                DlgStatistics.AddStatistic(ref HomeServerTabExtender.s_statisticsDatatable, "Shut down with force", shutdownInfo.machine);

				SaveStatistics();
                if (remote)
                {
                    Utility.WriteToLog(LogType.DEBUG, module, "ShutDown", string.Format("Remote>Send to port:{0}", aePort));
                    return _SendAction(ShutdownMethod.SHUTDOWNFORCE, shutdownInfo, aePort);
                }
                else
                {
                    Utility.WriteToLog(LogType.DEBUG, module, "ShutDown", "Local>Calling engine...");
                    return NativeDll.AESystemCall(shutdownInfo.key, shutdownInfo.machine, (int)ShutdownMethod.SHUTDOWNFORCE, shutdownInfo.reserved, shutdownInfo.warningtime, (int)shutdownInfo.reason, shutdownInfo.warningmessage, shutdownInfo.reserved2, shutdownInfo.macaddress);
                }
            }
            else
            {
                DlgStatistics.AddStatistic(ref HomeServerTabExtender.s_statisticsDatatable, "Shut down", shutdownInfo.machine);

				SaveStatistics();
                if (remote)
                {
                    Utility.WriteToLog(LogType.DEBUG, module, "ShutDown", string.Format("Remote>Send to port:{0}", aePort));
                    return _SendAction(ShutdownMethod.SHUTDOWN, shutdownInfo, aePort);
                }
                else
                {
                    Utility.WriteToLog(LogType.DEBUG, module, "ShutDown", "Local>Calling engine...");
                    return NativeDll.AESystemCall(shutdownInfo.key, shutdownInfo.machine, (int)ShutdownMethod.SHUTDOWN, shutdownInfo.reserved, shutdownInfo.warningtime, (int)shutdownInfo.reason, shutdownInfo.warningmessage, shutdownInfo.reserved2, shutdownInfo.macaddress);
                }
            }
        }


        /// <summary>
        /// Unlike the other actions, this keeps whatever warning message the caller supplied and
        /// reads the port only when remote is true. The remote path sends CANCEL to the "Port"
        /// listener.
        /// </summary>
        public int CancelShutdown(ShutdownInfo shutdownInfo, bool remote)
        {
            DlgStatistics.AddStatistic(ref HomeServerTabExtender.s_statisticsDatatable, "Action Canceled", shutdownInfo.machine);

			SaveStatistics();
            if (remote)
            {
                int aePort = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit",
                   "Port", AEProtocol.Port);

                Utility.WriteToLog(LogType.DEBUG, module, "CancelShutdown", string.Format("Remote>Send to port:{0}", aePort));
                return _SendAction(ShutdownMethod.CANCEL, shutdownInfo, aePort);
            }
            else
            {
                Utility.WriteToLog(LogType.DEBUG, module, "CancelShutdown", "Local>Calling engine...");
                return NativeDll.AESystemCall(shutdownInfo.key, shutdownInfo.machine, (int)ShutdownMethod.CANCEL, shutdownInfo.reserved, shutdownInfo.warningtime, (int)shutdownInfo.reason, shutdownInfo.warningmessage, shutdownInfo.reserved2, shutdownInfo.macaddress);
            }
        }


        /// <summary>
        /// Follows the same path as ShutDown, with a "(rebooting)" suffix and RESTARTFORCE or
        /// RESTART chosen by the force flag.
        /// </summary>
        public int Reboot(ShutdownInfo shutdownInfo, bool force, bool remote)
        {
            shutdownInfo.warningmessage = ShutdownSettings.WarningMessage + " (rebooting)";

            int aePort = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit",
                   "Port", AEProtocol.Port);

            if (force)
            {
                DlgStatistics.AddStatistic(ref HomeServerTabExtender.s_statisticsDatatable, "Reboot with force", shutdownInfo.machine);

				SaveStatistics();
                if (remote)
                {
                    Utility.WriteToLog(LogType.DEBUG, module, "Reboot", string.Format("Remote>Send to port:{0}", aePort));
                    return _SendAction(ShutdownMethod.RESTARTFORCE, shutdownInfo, aePort);
                }
                else
                {
                    Utility.WriteToLog(LogType.DEBUG, module, "Reboot", "Local>Calling engine...");
                    return NativeDll.AESystemCall(shutdownInfo.key, shutdownInfo.machine, (int)ShutdownMethod.RESTARTFORCE, shutdownInfo.reserved, shutdownInfo.warningtime, (int)shutdownInfo.reason, shutdownInfo.warningmessage, shutdownInfo.reserved2, shutdownInfo.macaddress);
                }
            }
            else
            {
                DlgStatistics.AddStatistic(ref HomeServerTabExtender.s_statisticsDatatable, "Reboot", shutdownInfo.machine);

				SaveStatistics();
                if (remote)
                {
                    Utility.WriteToLog(LogType.DEBUG, module, "Reboot", string.Format("Remote>Send to port:{0}", aePort));
                    return _SendAction(ShutdownMethod.RESTART, shutdownInfo, aePort);
                }
                else
                {
                    Utility.WriteToLog(LogType.DEBUG, module, "Reboot", "Local>Calling engine...");
                    return NativeDll.AESystemCall(shutdownInfo.key, shutdownInfo.machine, (int)ShutdownMethod.RESTART, shutdownInfo.reserved, shutdownInfo.warningtime, (int)shutdownInfo.reason, shutdownInfo.warningmessage, shutdownInfo.reserved2, shutdownInfo.macaddress);
                }
            }
        }


        /// <summary>
        /// Uses only the MAC address, not the machine name or port, and returns 1 whatever the send
        /// does.
        /// </summary>
        public int WakeOnLan(ShutdownInfo shutdownInfo)
        {
            DlgStatistics.AddStatistic(ref HomeServerTabExtender.s_statisticsDatatable, "Wake On Lan", shutdownInfo.machine);
            
			SaveStatistics();
            WOL.SendWOLPacket(shutdownInfo.macaddress);
            return 1;
        }



        /// <summary>
        /// Starts the Windows Remote Desktop client with "-v" and the machine name, then returns 0
        /// without waiting for the process.
        /// </summary>
        public int RemoteDesktop(ShutdownInfo shutdownInfo)
        {
            DlgStatistics.AddStatistic(ref HomeServerTabExtender.s_statisticsDatatable, "Remote Desktop", shutdownInfo.machine);
            
			SaveStatistics();
           
            Process.Start("mstsc", "-v " + shutdownInfo.machine);
            return 0;
        }
        


        /// <summary>
        /// Records the message text itself in the statistic. The remote path reads "PortTray",
        /// defaulting to AEProtocol.PortTray, rather than "Port", so messages go to a different
        /// listener than power actions.
        /// </summary>
        public int SendMessage(ShutdownInfo shutdownInfo, bool remote)
        {
            DlgStatistics.AddStatistic(ref HomeServerTabExtender.s_statisticsDatatable, "Message sent:" + shutdownInfo.warningmessage, shutdownInfo.machine);

			SaveStatistics();

            if (remote)
            {
                int aePort = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit",
                   "PortTray", AEProtocol.PortTray);

                Utility.WriteToLog(LogType.DEBUG, module, "SendMessage", string.Format("Remote>Send to port:{0}", aePort));
                return _SendAction(ShutdownMethod.SENDMESSAGE, shutdownInfo, aePort);
            }
            else
            {
                Utility.WriteToLog(LogType.DEBUG, module, "SendMessage", "Local>Calling engine...");
                // The local call passes zeros for reserved, warning time and reason, and empty
                // strings for the last two arguments, including the MAC address.
                return NativeDll.AESystemCall(shutdownInfo.key, shutdownInfo.machine, (int)ShutdownMethod.SENDMESSAGE, 0, 0, 0, shutdownInfo.warningmessage, string.Empty, string.Empty);
            }
        }



        /// <summary>
        /// Force selects SUSPEND and no force selects SLEEP. With remote false, nothing is sent and
        /// the method returns 0, after the statistic has already been saved.
        /// </summary>
        public int Sleepaction(ShutdownInfo shutdownInfo, bool force, bool remote)
        {
            shutdownInfo.warningmessage = ShutdownSettings.WarningMessage + " (Going to sleep)";
            DlgStatistics.AddStatistic(ref HomeServerTabExtender.s_statisticsDatatable, "Sleep", shutdownInfo.machine);
            
			SaveStatistics();
            if (remote)
            {
                int aePort = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit",
                   "Port", AEProtocol.Port);

                Utility.WriteToLog(LogType.DEBUG, module, "Sleepaction", string.Format("Remote>Send to port:{0}", aePort));
                int result;
                if (force)
                {
                    result = _SendAction(ShutdownMethod.SUSPEND, shutdownInfo, aePort);
                }
                else
                {
                    result = _SendAction(ShutdownMethod.SLEEP, shutdownInfo, aePort);
                }
                return result;
            }
            else
            {
				UIMessage.ShowWarningMessage("This action is not supported, install the client software and enable the option 'Use Client' in the settings.");
            }
            return 0;
        }


        /// <summary>
        /// Force selects HIBERNATE and no force selects HIBERNATESILENT. As with sleep, the local
        /// case only warns and returns 0.
        /// </summary>
        public int Hibernateaction(ShutdownInfo shutdownInfo, bool force, bool remote)
        {
            shutdownInfo.warningmessage = ShutdownSettings.WarningMessage + " (Go into hibernation)";
            DlgStatistics.AddStatistic(ref HomeServerTabExtender.s_statisticsDatatable, "Hibernate", shutdownInfo.machine);
            
			SaveStatistics();
            if (remote)
            {
                int aePort = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit",
                   "Port", AEProtocol.Port);

                Utility.WriteToLog(LogType.DEBUG, module, "Hibernateaction", string.Format("Remote>Send to port:{0}", aePort));
                int result;
                if (force)
                {
                    result = _SendAction(ShutdownMethod.HIBERNATE, shutdownInfo, aePort);
                }
                else
                {
                    result = _SendAction(ShutdownMethod.HIBERNATESILENT, shutdownInfo, aePort);
                }
                return result;
            }
            else
            {
				UIMessage.ShowWarningMessage("This action is not supported, install the client software and enable the option 'Use Client' in the settings.");
            }
            return 0;
        }


        /// <summary>
        /// Reads "PortTray" once, up front, for both branches. Force selects FORCELOGOFF and no
        /// force selects LOGOFF. When remote is false, the statistic is saved, a warning is shown
        /// and the method returns 0.
        /// </summary>
        public int Logoffaction(ShutdownInfo shutdownInfo, bool force, bool remote)
        {
            shutdownInfo.warningmessage = ShutdownSettings.WarningMessage + " (Logging off)";

            int aePort = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit",
                "PortTray", AEProtocol.PortTray);

            if (force)
            {
                DlgStatistics.AddStatistic(ref HomeServerTabExtender.s_statisticsDatatable, "Log off with force", shutdownInfo.machine);

				SaveStatistics();
                if (remote)
                {
                    Utility.WriteToLog(LogType.DEBUG, module, "Logoffaction", string.Format("Remote>Send to port:{0}", aePort));
                    return _SendAction(ShutdownMethod.FORCELOGOFF, shutdownInfo, aePort);
                }
                else
                {
					UIMessage.ShowWarningMessage("This action is not supported, install the client software and enable the option 'Use Client' in the settings.");
                }
            }
            else
            {
                DlgStatistics.AddStatistic(ref HomeServerTabExtender.s_statisticsDatatable, "Log off", shutdownInfo.machine);

				SaveStatistics();
                if (remote)
                {
                    Utility.WriteToLog(LogType.DEBUG, module, "Logoffaction", string.Format("Remote>Send to port:{0}", aePort));
                    return _SendAction(ShutdownMethod.LOGOFF, shutdownInfo, aePort);
                }
                else
                {
					UIMessage.ShowWarningMessage("This action is not supported, install the client software and enable the option 'Use Client' in the settings.");
                }
            }
            return 0;
        }


        /// <summary>
        /// Sends LOCK to the "PortTray" listener. With remote false, it warns and returns 0 after
        /// recording the statistic.
        /// </summary>
        public int LockWorkstationaction(ShutdownInfo shutdownInfo, bool remote)
        {
            shutdownInfo.warningmessage = ShutdownSettings.WarningMessage + " (Locking Workstation)";
            DlgStatistics.AddStatistic(ref HomeServerTabExtender.s_statisticsDatatable, "Lock Workstation", shutdownInfo.machine);
            
			SaveStatistics();
            if (remote)
            {
                int aePort = Utility.ReadIntFromRegistry(@"SOFTWARE\TelraRen\AutoExit",
                    "PortTray", AEProtocol.PortTray);

                Utility.WriteToLog(LogType.DEBUG, module, "LockWorkstationaction", string.Format("Remote>Send to port:{0}", aePort));
                return _SendAction(ShutdownMethod.LOCK, shutdownInfo, aePort);
            }
            else
            {
				UIMessage.ShowWarningMessage("This action is not supported, install the client software and enable the option 'Use Client' in the settings.");
            }
            return 0;
        }


        /// <summary>
        /// Static pass-through to AESystemCall2 with no machine, MAC address, statistics or
        /// logging. Its return value is returned unchanged.
        /// </summary>
        public static int SystemCall2(int key, int shutdownType, string messageText, int messageTimeout, int reasonCode, string reasonText, int reserved1, string reserved2)
        {
            return NativeDll.AESystemCall2(key, shutdownType, messageText, messageTimeout, reasonCode, reasonText, reserved1, reserved2);
        }
    }
}
