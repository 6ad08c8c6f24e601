/*
 * Sends Wake-on-LAN magic packets as UDP broadcasts and looks up a client's stored MAC address in
 * the local machine registry by machine name. SendWOLPacket parses each comma-separated address
 * into six bytes and passes them to SendPacket, which builds and broadcasts the packet;
 * GetMacAddress reads the registry on its own and shares no state.
 */
using System;
using System.Data;

namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    public class WOL
    {
        private static int SendPacket(byte[] macAddress)
        {
            using (System.Net.Sockets.UdpClient client = new System.Net.Sockets.UdpClient())
            {
                client.Connect(System.Net.IPAddress.Broadcast, 9);
                // Magic packet layout: six 0xFF bytes, then the MAC repeated 16 times, so 6 + 16 ×
                // 6 = 102 bytes.
                byte[] datagram = new byte[102];
                for (int i = 0; i < 6; i++) { datagram[i] = 0xff; }
                for (int i = 1; i <= 16; i++) {
                    // Copy i starts at offset i × 6, so copy 1 fills bytes 6–11 and copy 16 fills
                    // bytes 96–101.
                    for (int j = 0; j < 6; j++) { datagram[i * 6 + j] = macAddress[j]; }
                }
                return client.Send(datagram, datagram.Length);
            }
        }

        public static string GetMacAddress(string computerName)
        {
            string macAddress = string.Empty;
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows Home Server\Transport\Clients");
            foreach (string subKey in key.GetSubKeyNames())
            {
                Microsoft.Win32.RegistryKey key2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows Home Server\Transport\Clients\" + subKey);
                // A missing or non-string MachineName yields null from the cast, which never
                // matches; the comparison ignores case.
                if (computerName.Equals(key2.GetValue("MachineName") as string, StringComparison.OrdinalIgnoreCase))
                {
                    macAddress = key2.GetValue("MacAddress").ToString();
                    key2.Close();
                    break;
                }
                key2.Close();
            }
            key.Close();
            // Returns an empty string when no client's name matches.
            return macAddress;
        }

        /// <summary>
        /// Takes comma-separated addresses, each six hex octets separated by ':' or '-', e.g.
        /// "00:1A:2B:3C:4D:5E" or "00-1A-2B-3C-4D-5E". If a later entry throws, packets for
        /// earlier entries were already sent.
        /// </summary>
        public static void SendWOLPacket(string macAddress)
        {
            string[] macAddressArray = null;
            byte[] macByte = null;
            int i;
            foreach (string macAddressEach in macAddress.Split(','))
            {
                macAddressArray = macAddressEach.Split(':', '-');
                macByte = new byte[6];
                if (macAddressArray.Length == 6)
                {
                    for (i = 0; i < 6; i++)
                        macByte[i] = Convert.ToByte(macAddressArray[i], 16);
                    WOL.SendPacket(macByte);
                }
                else
                {
                    throw new ArgumentException("Length of MacAddress should be 6 instead of " + macAddressArray.Length);
                }
            }
            // Reached only after every entry was sent without throwing.
            Microsoft.HomeServer.Controls.QMessageBox.Show("Wake up message was sent!",
                                                               "Info");
        }
    }
}
