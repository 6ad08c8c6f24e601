/*
 * Declares platform-invoke entry points: two exports of sengcore.dll that take a key plus
 * shutdown, message, timeout and reason arguments, and the iphlpapi SendARP function. All three
 * use the stdcall convention and Unicode strings, and keep the last Win32 error for
 * Marshal.GetLastWin32Error.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    public static class NativeDll
    {
        [DllImport("sengcore.dll", EntryPoint = "AESystemCall", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int AESystemCall(int key, string machine, int shutdownmethod, int reserved, int warningtime, int reason, string warningmessage, string reserved2, string macaddress);

        [DllImport("sengcore.dll", EntryPoint = "AESystemCall2", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int AESystemCall2(int key, int shutdownType, string messageText, int messageTimeout, int reasonCode, string reasonText, int reserved1, string reserved2);

        /// <summary>
        /// SendARP takes IPv4 addresses packed as ints in network byte order; the caller allocates
        /// pMacAddr, passes its size in PhyAddrLen and gets back the number of bytes written.
        /// </summary>
        [DllImport("iphlpapi.dll", EntryPoint = "SendARP", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int SendARP(int DestIP, int SrcIP, [Out] byte[] pMacAddr, ref int PhyAddrLen);
    }
}
