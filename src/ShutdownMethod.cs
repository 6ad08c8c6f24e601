namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    /// <summary>
    /// SENDMESSAGE is 15, the number the local message call passes.
    /// </summary>
    public enum ShutdownMethod
    {
        SHUTDOWN = 1,
        SHUTDOWNFORCE = 2,
        RESTART = 3,
        RESTARTFORCE = 4,
        CANCEL = 5,
        SENDMESSAGE = 15,
        SLEEP = 16,
        SUSPEND = 17,
        HIBERNATE = 18,
        HIBERNATESILENT = 19,
        LOGOFF = 20,
        FORCELOGOFF = 21,
        LOCK = 22
    }
}
