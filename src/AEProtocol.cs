namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    /// <summary>
    /// The agent's wire constants. Sep is the text ShutdownEngine strips out of messages.
    /// </summary>
    public static class AEProtocol
    {
        public const string Sep = "||";
        public const string Act = "ACT";
        public const string Msg = "MSG";
        public const string Eot = "EOT";
        public const int Version = 2;
        public const int Port = 23511;
        public const int PortTray = 23512;
    }
}
