/*
 * Drives the tab's PC menu through Harness and checks the text that reaches a TCP listener at the
 * PC's address. Agent accepts one connection and reads until the request ends with AEProtocol.Eot.
 * It then answers "OK" and expects the tab to close its end. Wait pumps the WinForms loop until
 * that exchange is over. As the expected strings show, a request is its fields joined with "||".
 * Client lists are given as "name;description;IP address;online;MAC;OS major;OS minor" lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.HomeServer.HomeServerConsoleTab.AutoExit;
using Microsoft.Win32;
using WHSInfoIF;
using Xunit;

namespace HomeServerConsoleTab.AutoExit.Tests
{
    /// <summary>
    /// Listens where a PC's agent would, takes one request, answers it and sees the tab disconnect.
    /// </summary>
    sealed class Agent : IDisposable
    {
        readonly TcpListener m_Listener;
        readonly Task<string> m_Request;

        public Agent(string address, int port = AEProtocol.Port)
        {
            m_Listener = new TcpListener(IPAddress.Parse(address), port);
            m_Listener.Start();
            // LongRunning gives the blocking accept and reads a thread of their own, while the
            // test thread keeps pumping messages.
            m_Request = Task.Factory.StartNew(() =>
            {
                using (TcpClient client = m_Listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // A request that stalls before the end marker makes Read throw after 10 s,
                    // failing the task instead of hanging it; Wait allows 15 s.
                    stream.ReadTimeout = 10000;
                    byte[] buffer = new byte[4096];
                    string request = "";
                    while (!request.EndsWith(AEProtocol.Eot))
                        request += Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                    stream.Write(Encoding.UTF8.GetBytes("OK"), 0, 2);
                    // After "OK", a read of 0 bytes means the tab closed the connection. Any data
                    // instead gets a "not disconnected: " prefix, so every equality or StartsWith
                    // check on the result fails.
                    return stream.Read(buffer, 0, buffer.Length) == 0 ? request : "not disconnected: " + request;
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Only tells whether a request had finished (or failed) at the moment it is read, so "not
        /// Got" means nothing arrived so far.
        /// </summary>
        public bool Got { get { return m_Request.IsCompleted; } }

        public string Wait()
        {
            // Pumps instead of blocking, so the tab and Harness's dialog timer keep running on the
            // UI thread; Result rethrows a failed exchange as AggregateException.
            Assert.True(Harness.Pump(() => m_Request.IsCompleted, 15000), "no request");
            return m_Request.Result;
        }

        public void Dispose()
        {
            // Stopping the listener makes a still-waiting AcceptTcpClient throw, ending the task
            // of a PC that was never contacted.
            m_Listener.Stop();
        }
    }

    public class AgentTests
    {
        /// <summary>
        /// Each row gives the menu item, the UseForce setting, the method the request must carry,
        /// the port that gets it, and the text added to the warning. Log off and Lock go to
        /// PortTray; the rest go to Port.
        /// </summary>
        [Theory]
        [InlineData("Shut Down", false, ShutdownMethod.SHUTDOWN, AEProtocol.Port, " (shutting down)")]
        [InlineData("Shut Down", true, ShutdownMethod.SHUTDOWNFORCE, AEProtocol.Port, " (shutting down)")]
        [InlineData("Reboot", false, ShutdownMethod.RESTART, AEProtocol.Port, " (rebooting)")]
        [InlineData("Reboot", true, ShutdownMethod.RESTARTFORCE, AEProtocol.Port, " (rebooting)")]
        [InlineData("Cancel", false, ShutdownMethod.CANCEL, AEProtocol.Port, "")]
        [InlineData("Sleep", false, ShutdownMethod.SLEEP, AEProtocol.Port, " (Going to sleep)")]
        [InlineData("Sleep", true, ShutdownMethod.SUSPEND, AEProtocol.Port, " (Going to sleep)")]
        [InlineData("Hibernate", false, ShutdownMethod.HIBERNATESILENT, AEProtocol.Port, " (Go into hibernation)")]
        [InlineData("Hibernate", true, ShutdownMethod.HIBERNATE, AEProtocol.Port, " (Go into hibernation)")]
        [InlineData("Log off", false, ShutdownMethod.LOGOFF, AEProtocol.PortTray, " (Logging off)")]
        [InlineData("Log off", true, ShutdownMethod.FORCELOGOFF, AEProtocol.PortTray, " (Logging off)")]
        [InlineData("Lock Workstation", false, ShutdownMethod.LOCK, AEProtocol.PortTray, " (Locking Workstation)")]
        public void MenuAction_ReachesTheAgentAsTheMethodOfItsForce(string item, bool force, ShutdownMethod method, int port, string suffix)
        {
            using (Harness h = new Harness())
            using (Agent agent = new Agent("127.0.0.2", port))
            {
                // Written after the Harness constructor has deleted the file and before Open;
                // "UseForce=" + force gives "UseForce=True" or "UseForce=False".
                File.WriteAllText(Path.Combine(Harness.Data, "autoexit.dat"), "WarningMessage=Save your work\nTimeOut=45\nUseForce=" + force);
                h.Open().Menu("DESKTOP", item);
                // For "Shut Down" without force this is "ACT||2||1||Save your work (shutting
                // down)||45||80040001||Save your work (shutting
                // down)||username||password||0||||EOT". The warning, with its suffix, goes in
                // twice.
                Assert.Equal(string.Join("||", "ACT", "2", (int)method, "Save your work" + suffix, "45", "80040001", "Save your work" + suffix, "username", "password", "0", "", "EOT"), agent.Wait());
                // No dialog may open on the way: the action must reach the agent silently.
                Assert.Empty(h.Seen);
            }
        }

        [Fact]
        public void SendMessage_TakesTheTextFromTheDialogToTheTrayPort()
        {
            using (Harness h = new Harness().Open())
            using (Agent agent = new Agent("127.0.0.2", AEProtocol.PortTray))
            {
                // Queued before the click, so Harness's timer finds the step when the message
                // dialog opens. The expected "Dinneris ready" shows that "||" is taken out of the
                // text so it cannot split the fields.
                h.Dialogs(form => { Harness.All(form).OfType<Microsoft.HomeServer.Controls.PropertyPageEditableTextBoxField>().Single().Text = "Dinner||is ready"; Harness.Ok(form); });
                h.Menu("DESKTOP", "Send message");
                Assert.Equal("MSG||2||15||Dinneris ready||10||0||EOT", agent.Wait());
            }
        }

        [Fact]
        public void Actions_FollowTheServersListAndEachReachesItsOwnPc()
        {
            using (Harness h = new Harness("DESKTOP;;127.0.0.2;1;;10;0", "LAPTOP;;127.0.0.3;0;;10;0").Open())
            using (Agent desktop = new Agent("127.0.0.2"), laptop = new Agent("127.0.0.3"))
            {
                // LAPTOP has come online since the list was filled, and the server lists a client
                // with no name before the others.
                Harness.FillClients("DESKTOP;;127.0.0.2;1;;10;0", "LAPTOP;;127.0.0.3;1;;10;0");
                // Adds subkeys without a MachineName until WHSInfo lists one of them first, so the
                // tab meets a client whose name is null before DESKTOP and LAPTOP. Harness puts
                // the client key back afterwards.
                for (int n = 0; new WHSInfo().GetClientComputerInfo()[0].ComputerName != null; n++)
                    Registry.LocalMachine.CreateSubKey(WHSInfo.ClientsKey + @"\nameless" + n).Close();
                // LAPTOP was offline when the list was filled, so reaching it shows the action
                // uses the server's current list rather than the row's state.
                h.Menu("LAPTOP", "Shut Down");
                h.Menu("DESKTOP", "Reboot");
                // Method 1 is Shut Down and 3 is Reboot, as the engine lines in LocalTests also
                // show.
                Assert.StartsWith("ACT||2||1||", laptop.Wait());
                Assert.StartsWith("ACT||2||3||", desktop.Wait());
                Assert.Empty(h.Seen);
            }
        }

        [Fact]
        public void ShutDownAll_ReachesEveryOnlinePcButThisMachine()
        {
            // LAPTOP is offline, and the last PC carries this machine's own name, standing for the
            // server.
            using (Harness h = new Harness("DESKTOP;;127.0.0.2;1;;10;0", "LAPTOP;;127.0.0.3;0;;10;0", "OFFICE;;127.0.0.4;1;;10;0", Environment.MachineName + ";;127.0.0.5;1;;10;0").Open())
            using (Agent desktop = new Agent("127.0.0.2"), laptop = new Agent("127.0.0.3"), office = new Agent("127.0.0.4"), server = new Agent("127.0.0.5"))
            {
                // A null machine leaves no row selected; Shut Down All does not need one.
                h.Menu(null, "Shut Down All");
                // No autoexit.dat exists here, so the default warning is sent, with the shut-down
                // suffix.
                Assert.Contains("||1||" + ConfigFile.DefaultWarningMessage + " (shutting down)||", desktop.Wait());
                Assert.Contains("||1||", office.Wait());
                // Checked only after DESKTOP and OFFICE have answered, so it shows only that
                // nothing reached LAPTOP or the server by then.
                Assert.False(laptop.Got || server.Got);
            }
        }

        [Fact]
        public void Actions_StopAtTheCodesOwnChecks()
        {
            using (Harness h = new Harness("DESKTOP;;not-an-ip;1;;10;0", "LAPTOP;;127.0.0.3;0;;10;0", "OFFICE;;127.0.0.4;1;;10;0").Open())
            {
                // One OK for each of the four warnings that follow.
                h.Dialogs(Harness.Ok, Harness.Ok, Harness.Ok, Harness.Ok);
                h.Menu(null, "Shut Down");
                h.Menu("LAPTOP", "Reboot");
                h.Menu("DESKTOP", "Shut Down");
                // 65536 lies just beyond the highest TCP port, 65535.
                Harness.Set("Port", 65536);
                h.Menu("OFFICE", "Shut Down");
                Assert.Equal(new[] { "Warning: Please select a machine first!", "Warning: The machine is 'Offline', can't continue!", "Warning: IP invalid!", "Warning: Port invalid!" }, h.Seen);

                Harness.Set("Port", AEProtocol.Port);
                h.Menu("OFFICE", "Shut Down");
                string log = Path.Combine(Harness.Data, "autoexit.log");
                Assert.True(Harness.Pump(() => File.ReadAllText(log).Contains("OnError\tError occured:Connection refused (10061)")), File.ReadAllText(log));
            }
        }
    }
}
