/*
 * Tests the actions that do not go to a PC's agent. With UseClient 0, menu actions are handed to
 * the shutdown engine. The line it prints is captured through Harness.Stdout and compared word for
 * word. Wake on LAN packets are caught on UDP port 9. MAC edits are checked in the list and in the
 * registry. Remote Desktop is run through an mstsc found first on PATH. The server's shutdown
 * dialog is opened from the toolbar.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using Microsoft.HomeServer.Controls;
using Microsoft.HomeServer.HomeServerConsoleTab.AutoExit;
using Microsoft.Win32;
using Xunit;

namespace HomeServerConsoleTab.AutoExit.Tests
{
    public class LocalTests
    {
        const string Unsupported = "Warning: This action is not supported, install the client software and enable the option 'Use Client' in the settings.";

        /// <summary>
        /// The numbers are the engine's method codes for these three items.
        /// </summary>
        [Theory]
        [InlineData("Shut Down", 1, " (shutting down)")]
        [InlineData("Reboot", 3, " (rebooting)")]
        [InlineData("Cancel", 5, "")]
        public void UseClientOff_ActionReachesTheEngine(string item, int method, string suffix)
        {
            using (Harness h = new Harness())
            {
                // Set before Open, so the new tab takes its actions to the engine rather than to
                // an agent.
                Harness.Set("UseClient", 0);
                h.Open();
                // The engine prints one line for each call, so the newline marks the call's end.
                string output = Harness.Stdout(() => h.Menu("DESKTOP", item), o => o.Contains("\n"));
                Assert.Empty(h.Seen);
                Assert.Equal(String.Format("sengcore: AESystemCall method={0} machine=127.0.0.2 timeout=30 reason=0x80040001 message={1}{2}\n", method, ConfigFile.DefaultWarningMessage, suffix), output);
            }
        }

        [Fact]
        public void UseClientOff_MessageReachesTheEngineOrWarnsForVersion6AndAgentOnlyActionsWarn()
        {
            // DESKTOP reports OS 10.0 and VISTA OS 6.0.
            using (Harness h = new Harness("DESKTOP;;127.0.0.2;1;;10;0", "VISTA;;127.0.0.3;1;;6;0"))
            {
                Harness.Set("UseClient", 0);
                h.Open().Dialogs(form => { Harness.All(form).OfType<PropertyPageEditableTextBoxField>().Single().Text = "Hi"; Harness.Ok(form); });
                // A message goes as method 15, with no time-out and no reason code.
                Assert.Equal("sengcore: AESystemCall method=15 machine=127.0.0.2 timeout=0 reason=0x00000000 message=Hi\n",
                    Harness.Stdout(() => h.Menu("DESKTOP", "Send message"), o => o.Contains("\n")));
                // The text entry is for VISTA's message dialog; the five OKs answer the version
                // warning and the four warnings that follow.
                h.Dialogs(form => { Harness.All(form).OfType<PropertyPageEditableTextBoxField>().Single().Text = "Hi"; Harness.Ok(form); }, Harness.Ok, Harness.Ok, Harness.Ok, Harness.Ok, Harness.Ok);
                h.Menu("VISTA", "Send message");
                foreach (string item in new[] { "Sleep", "Hibernate", "Log off", "Lock Workstation" }) h.Menu("DESKTOP", item);
                // Skip(1) passes over DESKTOP's message dialog. For VISTA the message dialog still
                // opens before the version warning. Each agent-only action warns once.
                Assert.Equal(new[] { "Send message: ", "Warning: This version of Windows doesn't support this feature!", Unsupported, Unsupported, Unsupported, Unsupported }, h.Seen.Skip(1));
            }
        }

        [Fact]
        public void SystemCall2_PassesStraightToTheEngine()
        {
            // Whatever is passed is printed unchanged; the first argument and the last two do not
            // appear in the line.
            Assert.Equal("sengcore: AESystemCall2 method=2 timeout=10 reason=7 message=Bye reasontext=Planned\n",
                Harness.Stdout(() => ShutdownEngine.SystemCall2(0x2F6, 2, "Bye", 10, 7, "Planned", 0, ""), o => o.Contains("\n")));
        }

        [Fact]
        public void WakeOnLan_SendsAMagicPacketForEachAddressOfAnOfflinePc()
        {
            // The test refuses to run unless every network interface is loopback.
            Assert.True(NetworkInterface.GetAllNetworkInterfaces().All(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback), "run in the loopback-only network namespace");
            // LAPTOP has two MACs, written with ":" and "-"; BAD has only three bytes; DESKTOP is
            // online.
            using (Harness h = new Harness("LAPTOP;;127.0.0.3;0;00:11:22:33:44:55,66-77-88-99-AA-BB;10;0", "BAD;;127.0.0.4;0;00:11:22;10;0", "DESKTOP;;127.0.0.2;1;00:11:22:33:44:56;10;0"))
            using (UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Any, 9)))
            {
                // The fourth result dialog has no step and is closed by Harness.
                h.Open().Dialogs(Harness.Ok, Harness.Ok, Harness.Ok);
                h.Menu("LAPTOP", "Wake On Lan");
                h.Menu("BAD", "Wake On Lan");
                h.Menu("DESKTOP", "Wake On Lan");
                // DESKTOP has gone offline since the list was filled.
                Harness.FillClients("DESKTOP;;127.0.0.2;0;00:11:22:33:44:56;10;0");
                h.Menu("DESKTOP", "Wake On Lan");
                Assert.Equal(new[] { "Info: Wake up message was sent!", "Error: Length of MacAddress should be 6 instead of 3", "Warning: The machine is 'Online', can't continue!", "Info: Wake up message was sent!" }, h.Seen);
                IPEndPoint from = null;
                // Packets come in order: LAPTOP's two, then DESKTOP's one; the last check shows
                // BAD and the online attempt sent none.
                foreach (string mac in new[] { "001122334455", "66778899AABB", "001122334456" })
                {
                    byte[] packet = listener.Receive(ref from);
                    // 102 bytes is 6 bytes of FF followed by the 6-byte MAC 16 times: 6 + 16 × 6.
                    Assert.Equal(102, packet.Length);
                    // BitConverter.ToString gives "FF-FF-...", so the hyphens are dropped before
                    // comparing.
                    Assert.Equal("FFFFFFFFFFFF" + string.Concat(Enumerable.Repeat(mac, 16)), BitConverter.ToString(packet).Replace("-", ""));
                }
                Assert.Equal(0, listener.Available);
            }
        }

        [Fact]
        public void EditMacAddress_KeepsItShowsItAndEmptyRemovesIt()
        {
            using (Harness h = new Harness().Open())
            {
                Action<Form> enter(string text) => form => { Harness.All(form).OfType<PropertyPageEditableTextBoxField>().Single().Text = text; Harness.Ok(form); };
                h.Dialogs(enter("00:11:22:33:44:66,00-11-22-33-44-77"));
                h.Menu("DESKTOP", "Edit MAC address");
                Assert.Equal("00:11:22:33:44:66,00-11-22-33-44-77", h.Row("DESKTOP").SubItems[4].Text);
                // The edit is kept under the tab's key, in a subkey named after the PC.
                Assert.Equal("00:11:22:33:44:66,00-11-22-33-44-77", Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + Harness.Key + @"\DESKTOP", "MACAddress", null));

                // After each error the edit dialog opens again: entry, error OK, entry, error OK,
                // and then Cancel. This puts the errors at Seen[2] and Seen[4].
                h.Dialogs(enter("00:11:22"), Harness.Ok, enter("00:11:22:33:44:55:66:77"), Harness.Ok, Harness.Click("Cancel"));
                h.Menu("DESKTOP", "Edit MAC address");
                // Substring(7) skips a five-letter caption and its ": ".
                Assert.Equal("Illegal MAC Address format! Should be:xx:xx:xx:xx:xx:xx", h.Seen[2].Substring(7));
                Assert.Equal("Illegal format, use , as seperator e.g:00:00:00:00:00:00,11:11:11:11:11:11", h.Seen[4].Substring(7));
                // Cancel after the failed entries keeps the earlier value.
                Assert.Equal("00:11:22:33:44:66,00-11-22-33-44-77", h.Row("DESKTOP").SubItems[4].Text);

                h.Dialogs(enter(""));
                h.Menu("DESKTOP", "Edit MAC address");
                // An empty entry deletes the PC's subkey, and the row falls back to the MAC the
                // server reports.
                Assert.Equal("00:11:22:33:44:55", h.Row("DESKTOP").SubItems[4].Text);
                Assert.Null(Registry.LocalMachine.OpenSubKey(Harness.Key + @"\DESKTOP"));
            }
        }

        [Fact]
        public void RemoteDesktop_StartsMstscForThePcAndTheServer()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            // Puts stubs/bin, four folders above the build folder, first on PATH with the Unix ":"
            // separator; PATH is put back in finally because it belongs to the whole process.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(Harness.Folder, "../../../../stubs/bin")) + ":" + path);
            try
            {
                using (Harness h = new Harness().Open())
                {
                    // A PC is reached by its IP address and the server by the name SERVER.
                    Assert.Equal("mstsc -v 127.0.0.2\n", Harness.Stdout(() => h.Menu("DESKTOP", "Remote Desktop"), o => o.Contains("\n")));
                    Assert.Equal("mstsc -v SERVER\n", Harness.Stdout(() => h.ToolBar("Remote Desktop Server"), o => o.Contains("\n")));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void ShutDownServer_OpensTheConsolesShutdownDialog()
        {
            using (Harness h = new Harness().Open())
            {
                h.ToolBar("Shut Down Server");
                Assert.Contains(Application.OpenForms.Cast<Form>(), f => f is Microsoft.HomeServer.Controls.ShutdownDialog && f.Visible);
            }
        }
    }
}
