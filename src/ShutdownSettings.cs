namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    /// <summary>
    /// The settings that ConfigFile loads from and saves to autoexit.dat.
    /// </summary>
    public static class ShutdownSettings
    {
        public static string WarningMessage = ConfigFile.DefaultWarningMessage;
        public static int TimeOut = ConfigFile.DefaultTimeOut;
        public static bool UseForce;
    }
}
