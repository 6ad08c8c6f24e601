using System.Linq;
using System.Windows.Forms;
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
                Assert.Equal(new[] { "DESKTOP", "Living room", "127.0.0.2", "Online", "00:11:22:33:44:55" },
                    h.Row("DESKTOP").SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
                Assert.Equal(0, h.Row("DESKTOP").ImageIndex);
                Assert.Equal("Offline", h.Row("LAPTOP").SubItems[3].Text);
                Assert.Equal(1, h.Row("LAPTOP").ImageIndex);

                Harness.FillClients("OFFICE;Office;127.0.0.4;1;00:00:00:00:00:01;10;0");
                h.ToolBar("Refresh");
                Assert.Equal(new[] { "OFFICE" }, h.List.Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }
    }
}
