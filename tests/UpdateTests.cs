/*
 * Answers update requests from a loopback listener that the process's http_proxy points at, and
 * checks how the tab's update check reacts. A newer version is offered and then downloaded to the
 * chosen folder. An older version with DISABLE turns the check off without a box, and with nothing
 * listening an error box appears.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.HomeServer.HomeServerConsoleTab.AutoExit;
using Xunit;

namespace HomeServerConsoleTab.AutoExit.Tests
{
    /// <summary>
    /// Answers, as the proxy that http_proxy names, the update file for its .xml address and the
    /// update itself for any other.
    /// </summary>
    sealed class UpdateServer : IDisposable
    {
        /// <summary>
        /// Both the listener and the proxy variable use this one fixed port, so only one server can
        /// listen at a time.
        /// </summary>
        const int Port = 18731;
        readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, Port);

        /// <summary>
        /// Runs once before the first server is built, so requests that honour http_proxy go to
        /// this port from then on.
        /// </summary>
        static UpdateServer()
        {
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Port + "/");
        }

        public UpdateServer(string version, string action)
        {
            string xml = "<update><version>" + version + "</version><action>" + action + "</action><url>http://updates.example/files/AutoExit-" + version + ".zip</url></update>";
            m_Listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (TcpClient client = m_Listener.AcceptTcpClient())
                        {
                            StreamReader reader = new StreamReader(client.GetStream());
                            string request = reader.ReadLine();
                            // Reads past the headers to the blank line that ends them before
                            // answering.
                            while (reader.ReadLine().Length > 0) { }
                            // A proxy request line carries the full address followed by a space,
                            // so only the exact .xml address gets the update file and any other
                            // request gets the update body.
                            byte[] body = Encoding.UTF8.GetBytes(request.Contains("http://updates.example/downloads/liveautoexitwhs.xml ") ? xml : "update " + version);
                            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                            client.GetStream().Write(head, 0, head.Length);
                            client.GetStream().Write(body, 0, body.Length);
                        }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // Stopping the listener makes the blocked accept throw SocketException, which ends the
            // background thread.
            m_Listener.Stop();
        }
    }

    public class UpdateTests
    {
        static Harness Start(params Action<Form>[] dialogs)
        {
            Harness h = new Harness();
            Harness.Set("CheckForUpdates", 1);
            h.Dialogs(dialogs);
            return h.Open();
        }

        [Fact]
        public void NewerVersion_IsOfferedAndDownloadedToTheChosenFolder()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "update-" + Guid.NewGuid())).FullName;
            // The second dialog is the folder prompt, and its FolderBrowserDialog is read from the
            // form's private owner field so the temp folder can be set before OK.
            Action<Form> choose = form =>
            {
                ((FolderBrowserDialog)form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form)).SelectedPath = folder;
                Harness.Ok(form);
            };
            using (new UpdateServer("9.1.0.0", "ENABLE"))
            using (Harness h = Start(Harness.Ok, choose))
            {
                string file = Path.Combine(folder, "AutoExit-9.1.0.0.zip");
                // The saved text matches the server's non-xml answer, so the file came from the
                // download request.
                Assert.True(Harness.Pump(() => File.Exists(file) && File.ReadAllText(file) == "update 9.1.0.0", 10000), string.Join("\n", h.Seen));
                Assert.Equal("Update: Version 9.1.0.0 is available (you have 2.0.0.0). Download it now?", h.Seen[0]);
                Assert.Equal(1, Utility.ReadIntFromRegistry(Harness.Key, "CheckForUpdates", 0));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void OlderVersion_IsNotOfferedAndDisableTurnsTheCheckOff()
        {
            using (new UpdateServer("1.9.0.0", "DISABLE"))
            using (Harness h = Start())
            {
                Assert.True(Harness.Pump(() => Utility.ReadIntFromRegistry(Harness.Key, "CheckForUpdates", 1) == 0));
                Harness.Pump(() => false, 1000);
                Assert.Empty(h.Seen);
            }
        }

        [Fact]
        public void NoServer_GivesTheCodesErrorMessage()
        {
            // Building and disposing a server runs the static constructor, so http_proxy names the
            // port while nothing listens on it.
            using (new UpdateServer("9.1.0.0", "")) { }
            using (Harness h = Start())
            {
                Assert.True(Harness.Pump(() => h.Seen.Count > 0, 10000));
                Assert.StartsWith("Error: There was a problem checking for an update:", h.Seen.Single());
            }
        }
    }
}
