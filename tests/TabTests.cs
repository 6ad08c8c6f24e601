/*
 * Opens the console tab through the test harness and checks its caption, its image and the rows
 * built from the stored clients. It then checks that both the toolbar refresh and the timed
 * refresh reread the clients.
 */
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using WHSInfoIF;
using Xunit;

namespace HomeServerConsoleTab.AutoExit.Tests
{
    public class TabTests
    {
        [Fact]
        public void OpenTab_ListsClientsAndRefreshRereadsThem()
        {
            using (Harness h = new Harness().Open())
            {
                Assert.Equal("TelraRen\nAutoExit", h.Tab.TabText);
                Assert.NotNull(h.Tab.TabImage);
                // These are the five columns expected for DESKTOP, running from its name to its
                // MAC address.
                Assert.Equal(new[] { "DESKTOP", "Living room", "127.0.0.2", "Online", "00:11:22:33:44:55" },
                    h.Row("DESKTOP").SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                // The online client gets image 0 and the offline one gets image 1.
                Assert.Equal(0, h.Row("DESKTOP").ImageIndex);
                Assert.Equal("Offline", h.Row("LAPTOP").SubItems[3].Text);
                Assert.Equal(1, h.Row("LAPTOP").ImageIndex);

                // After the toolbar refresh the list holds only this client, so the refresh
                // replaces the rows rather than adding to them.
                Harness.FillClients("OFFICE;Office;127.0.0.4;1;00:00:00:00:00:01;10;0");
                h.ToolBar("Refresh");
                Assert.Equal(new[] { "OFFICE" }, h.List.Items.Cast<ListViewItem>().Select(i => i.Text));

                // The 25 s refresh fills the list on the console's thread; a PC whose MAC address
                // can't be read shows zeros, and no box comes up.
                Harness.FillClients("DESKTOP;;127.0.0.2;1;;10;0");
                Registry.LocalMachine.OpenSubKey(WHSInfo.ClientsKey + @"\0", true).DeleteValue("MacAddress");
                ((System.Timers.Timer)h.Tab.GetType().GetField("m_RefreshTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h.Tab)).Interval = 250;
                Thread.Sleep(1000);
                // The sleep blocks this thread, so the old row stays until messages are pumped on
                // the next line.
                Assert.Equal("OFFICE", h.List.Items[0].Text);
                Assert.True(Harness.Pump(() => h.List.Items[0].Text == "DESKTOP"));
                Assert.Equal("00:00:00:00:00:00", h.Row("DESKTOP").SubItems[4].Text);
                Assert.Empty(h.Seen);
            }
        }
    }
}
