/*
 * Static helpers for integer and typed values under HKLM, and for an append-only, tab-separated
 * log file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    /// <summary>
    /// Registry values live under HKEY_LOCAL_MACHINE; the log is autoexit.log in the start folder.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Serialises appends so that lines written from several threads do not interleave.
        /// </summary>
        private static readonly object s_logLock = new object();

        public static int ReadIntFromRegistry(string path, string name, int defaultValue)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
            {
                // A missing key and a missing value both give defaultValue; a stored value goes
                // through Convert.ToInt32, so a string such as "5" also reads as 5.
                object value = key == null ? null : key.GetValue(name);
                return value == null ? defaultValue : Convert.ToInt32(value);
            }
        }

        public static void WriteToRegistry(string path, string name, object value, RegistryValueKind kind)
        {
            // CreateSubKey opens the key writable, or creates it together with any missing parent
            // keys.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
            {
                key.SetValue(name, value, kind);
            }
        }

        public static void WriteToLog(LogType type, string module, string function, string message)
        {
            lock (s_logLock)
            {
                File.AppendAllText(Path.Combine(Application.StartupPath, "autoexit.log"),
                    String.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}\t{4}{5}", DateTime.Now, type, module, function, message, Environment.NewLine));
            }
        }
    }
}
