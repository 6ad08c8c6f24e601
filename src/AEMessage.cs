/*
 * A plain data holder for one agent request: version, shutdown type, message text, time-out,
 * reason, user credentials and two extra values.
 */
namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    public class AEMessage
    {
        public int Version;
        public int ShutdownType;
        public string MessageText;
        public int MessageTimeout;
        public int ReasonCode;
        public string ReasonText;
        public string UserName;
        public string UserPassword;
        public int ExtraData;
        public string ExtraData2;
    }
}
