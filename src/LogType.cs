/*
 * Kinds of log entry; WriteToLog writes the value's name into each line.
 */
namespace Microsoft.HomeServer.HomeServerConsoleTab.AutoExit
{
    public enum LogType
    {
        DEBUG,
        ERROR,
        LOG_MESSAGE,
        LOG_ERROR
    }
}
