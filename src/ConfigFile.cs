/*
 * Reads and writes the three ShutdownSettings values as name=value lines. Load first resets all
 * three to their defaults, then applies each recognised line in order, so a later duplicate name
 * wins.
 */
using System;
using System.IO;

namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    /// <summary>
    /// autoexit.dat holds one "name=value" line per setting. A missing file or value keeps the
    /// default.
    /// </summary>
    public static class ConfigFile
    {
        public const string DefaultWarningMessage = "This computer is shut down by the home server";
        public const int DefaultTimeOut = 30;

        public static void Load(string path)
        {
            ShutdownSettings.WarningMessage = DefaultWarningMessage;
            ShutdownSettings.TimeOut = DefaultTimeOut;
            ShutdownSettings.UseForce = false;
            if (!File.Exists(path)) return;

            foreach (string line in File.ReadAllLines(path))
            {
                // Splits at the first '=', so "WarningMessage=a=b" gives the message "a=b"; lines
                // without '=' and unknown names are skipped.
                int split = line.IndexOf('=');
                if (split < 0) continue;
                string value = line.Substring(split + 1);
                switch (line.Substring(0, split))
                {
                    case "WarningMessage": ShutdownSettings.WarningMessage = value; break;
                    // Convert.ToInt32 and Convert.ToBoolean throw FormatException on bad text,
                    // leaving values from earlier lines already applied.
                    case "TimeOut": ShutdownSettings.TimeOut = Convert.ToInt32(value); break;
                    case "UseForce": ShutdownSettings.UseForce = Convert.ToBoolean(value); break;
                }
            }
        }

        public static void Save(string path)
        {
            File.WriteAllLines(path, new string[] {
                "WarningMessage=" + ShutdownSettings.WarningMessage,
                "TimeOut=" + ShutdownSettings.TimeOut,
                "UseForce=" + ShutdownSettings.UseForce });
        }
    }
}
